using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

/// <summary>
/// Tactic file layout: 8 name bytes, 1 skipped byte, 350 cell bytes in player-major order (all 35
/// positions for player 0, then player 1, and so on), then any trailing bytes. Parse state is held
/// in static fields, so concurrent calls share and overwrite it.
/// </summary>
public static class TACParser
{
	private static string m_tacticName = String.Empty;
	/// <summary>
	/// Keyed by ball position (0-34) first, then by player index (0-9), so each ball position holds
	/// the whole team's cells.
	/// </summary>
	private static Dictionary<int, Dictionary<int, Cell>> m_playerPositions = null;
	private static int[] m_finalBytes = null;
	private const int c_nameLength = 8;
	private const int c_junkLength = 1;
	/// <summary>
	/// Ten players times 35 ball positions, one byte each.
	/// </summary>
	private const int c_playerLength = 350;
	private const int c_numPlayers = 10;

	public static Formation LoadTacticAsset(TextAsset tacticAsset)
	{
		byte [] allBytes = tacticAsset.bytes;

		//init
		m_tacticName = String.Empty;
		m_playerPositions = new Dictionary<int, Dictionary<int, Cell>>();
		// Trailing buffer size is file length minus 359 header and player bytes; a file shorter
		// than 359 bytes makes this negative and the allocation throws before any parsing.
		m_finalBytes = new int[allBytes.Length - c_playerLength - c_nameLength - c_junkLength];
		int thisByte;
		String hex;
		int currentReadByte = 0;

		//read the formation name
		for (int i = 0; i < c_nameLength; i++)
		{
			thisByte = allBytes[currentReadByte++];
			// Each name byte is cast straight to a char, so the name is always 8 characters,
			// padding included.
			m_tacticName += (char) thisByte;
		}
		//read off one byte of junk
		currentReadByte++;

		//we store the positions as perspectives per position.
		for (int playerInFormation = 0; playerInFormation < c_numPlayers; playerInFormation++)
		{
			//position
			for (int positionInFormation = 0; positionInFormation < 35; positionInFormation++)
			{
				//init position
				if (!m_playerPositions.ContainsKey(positionInFormation))
				{
					m_playerPositions[positionInFormation] = new Dictionary<int, Cell>();
				}
				//get hex value
				thisByte = allBytes[currentReadByte++];
				hex = String.Format("{0:X2}", thisByte);

				//split into high value and low value
				int x = Int32.Parse(hex.Substring(0,1), System.Globalization.NumberStyles.HexNumber);
				int y = Int32.Parse(hex.Substring(1,1), System.Globalization.NumberStyles.HexNumber);

				//parse into this perspective slot
				m_playerPositions[positionInFormation][playerInFormation] = new Cell(x, y);
			}
		}

		//save the rest of the file as bytes (don't care about these yet).
		int j = 0;
		// Fills m_finalBytes exactly, since its length was sized to the bytes left after the
		// cells.
		while (currentReadByte < allBytes.Length)
		{
			thisByte = allBytes[currentReadByte++];
			m_finalBytes[j] = thisByte;
			j++;
		}

		//return the new formation
		return new Formation(m_tacticName, m_playerPositions);
	}

	public static Formation LoadTacticFile(string filePath)
	{
		using (StreamReader reader = new StreamReader(filePath))
		{
			//init
			m_tacticName = String.Empty;
			m_playerPositions = new Dictionary<int, Dictionary<int, Cell>>();
			// If the stream reaches its end early, ReadByte returns -1; formatted as "X2" that is
			// "FFFFFFFF", so a short file yields Cell(15, 15) instead of failing.
			m_finalBytes = new int[reader.BaseStream.Length - c_playerLength - c_nameLength - c_junkLength];
			int thisByte;
			String hex;

			//read the formation name
			for (int i = 0; i < c_nameLength; i++)
			{
				thisByte = reader.BaseStream.ReadByte();
				m_tacticName += (char) thisByte;
			}
			//read off one byte of junk
			reader.BaseStream.ReadByte();

			//we store the positions as perspectives per position.
			for (int playerInFormation = 0; playerInFormation < c_numPlayers; playerInFormation++)
			{
				//position
				for (int positionInFormation = 0; positionInFormation < 35; positionInFormation++)
				{
					//init position
					if (!m_playerPositions.ContainsKey(positionInFormation))
					{
						m_playerPositions[positionInFormation] = new Dictionary<int, Cell>();
					}
					//get hex value
					thisByte = reader.BaseStream.ReadByte();
					hex = String.Format("{0:X2}", thisByte);

					//split into high value and low value
					int x = Int32.Parse(hex.Substring(0,1), System.Globalization.NumberStyles.HexNumber);
					int y = Int32.Parse(hex.Substring(1,1), System.Globalization.NumberStyles.HexNumber);

					//parse into this perspective slot
					m_playerPositions[positionInFormation][playerInFormation] = new Cell(x, y);
				}
			}

			//save the rest of the file as bytes (don't care about these yet).
			int j = 0;
			while( (thisByte = reader.BaseStream.ReadByte()) != -1)
			{
				m_finalBytes[j] = thisByte;
				j++;
			}

			//return the new formation
			return new Formation(m_tacticName, m_playerPositions);
		}
	}

	/// <summary>
	/// Role files have no header: byte index i becomes key i, using the same nibble split into a
	/// cell.
	/// </summary>
	public static Dictionary<int, Cell> LoadFormationRoleAsset(TextAsset roleAsset)
	{
		byte[] allBytes = roleAsset.bytes;
		Dictionary<int, Cell> roleDictionary = new Dictionary<int, Cell>();

		//we store the positions as perspectives per position.
		for (int position = 0; position < allBytes.Length; position++)
		{
			//position
			int thisByte = allBytes[position];
			String hex = String.Format("{0:X2}", thisByte);

			//split into high value and low value
			int x = Int32.Parse(hex.Substring(0,1), System.Globalization.NumberStyles.HexNumber);
			int y = Int32.Parse(hex.Substring(1,1), System.Globalization.NumberStyles.HexNumber);

			//parse into this position role slot
			roleDictionary[position] = new Cell(x, y);
		}
		//return the new dictionary
		return roleDictionary;
	}
		
	//used only to extract data from the game's native files, do not use.
	public static byte[][] ReadRawFormationData(TextAsset tacticAsset)
	{
		//init
		byte [] allBytes = tacticAsset.bytes;
		m_finalBytes = new int[allBytes.Length - c_playerLength - c_nameLength - c_junkLength];
		byte thisByte;
		byte[][] roleBytes = new byte[c_numPlayers][];
		int currentReadByte = 0;

		//read the formation name
		for (int i = 0; i < c_nameLength; i++)
		{
			thisByte = allBytes[currentReadByte++];
			// m_tacticName is not reset here, so each call appends to the name left by the last
			// load.
			m_tacticName += (char) thisByte;
		}
		//read off one byte of junk
		currentReadByte++;

		//we store the positions as perspectives per position.
		for (int playerInFormation = 0; playerInFormation < c_numPlayers; playerInFormation++)
		{
			roleBytes[playerInFormation] = new byte[35];
			//position
			for (int positionInFormation = 0; positionInFormation < 35; positionInFormation++)
			{
				//get hex value of x/y
				thisByte = allBytes[currentReadByte++];
				//parse into this perspective slot
				roleBytes[playerInFormation][positionInFormation] = thisByte;
			}
		}

		//save the rest of the file as bytes (don't care about these yet).
		int j = 0;
		while (currentReadByte < allBytes.Length)
		{
			thisByte = allBytes[currentReadByte++];
			m_finalBytes[j] = thisByte;
			j++;
		}

		return roleBytes;
	}
}
