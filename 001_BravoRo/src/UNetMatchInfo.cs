/// <summary>
/// Match info.
/// This is used to pass requests back and forth with UNet local match requests...
/// </summary>
public class UNetMatchInfo {

	public bool isActive {
		get;
		set;
	}

	public OpponentBase opponent {
		get;
		set;
	}

	public int teamId {
		get;
		set;
	}

	public string hostname {
		get;
		set;
	}
	public int port {
		get;
		set;
	}

	public float readyTimeStamp {
		get;
		set;
	}
	public bool isManualConnect {
		get;
		set;
	}
}
