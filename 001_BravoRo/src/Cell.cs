using UnityEngine;

/// <summary>
/// A '2d-coordinate' that can be used to identify things (not exactly) by where they are on the screen. (0,0) is the bottom left corner of the screen, (Width, Height) is the top right corner of the screen. No negative values.
/// </summary>
public struct Cell
{
    /// <summary>
    /// A mutable value type. Copies taken from collections or properties do not see later X or Y
    /// assignments.
    /// </summary>
    private int m_x;
    private int m_y;

    /// <summary>
    /// Creates a new cell with the given x and y.
    /// </summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y Coordinate.</param>
    public Cell(int x, int y)
    {
        m_x = x;
        m_y = y;
    }
    
    /// <summary>
    /// Gets or sets the x coordinate. Valid values between 0 and Width, inclusive.
    /// </summary>
    public int X
    {
        // No range check is done. The width and height bounds in the summary are up to callers,
        // and a negative value passes through to grid indexing.
        get { return m_x; }
        set { m_x = value; }
    }
    
    /// <summary>
    /// Gets or sets the y coordinate. Valid values between 0 and Height, inclusive.
    /// </summary>
    public int Y
    {
        get { return m_y; }
        set { m_y = value; }
    }

    /// <summary>
    /// Checks if the two given cells are equal.
    /// </summary>
    /// <param name="cellA">Cell A.</param>
    /// <param name="cellB">Cell B.</param>
    /// <returns>True if both cells are equal, false if not.</returns>
    public static bool operator ==(Cell cellA, Cell cellB)
    {
        return cellA.X == cellB.X && cellA.Y == cellB.Y;
    }

    /// <summary>
    /// Checks if the two given cells are NOT equal.
    /// </summary>
    /// <param name="cellA">Cell A.</param>
    /// <param name="cellB">Cell B.</param>
    /// <returns>False if both cells are equal, true if not.</returns>
    public static bool operator !=(Cell cellA, Cell cellB)
    {
        return !(cellA == cellB);
    }

    /// <summary>
    /// Checks if this instance is equal to another cell.
    /// </summary>
    /// <param name="obj">Other object to compare against.</param>
    /// <returns>True if both are equal, false if not.</returns>
    public override bool Equals(object obj)
    {
        if (obj == null) { return false; }
        if (!(obj is Cell)) { return false; }
        Cell cell = (Cell)obj;
        return m_x == cell.m_x && m_y == cell.m_y;
    }

    /// <summary>
    /// Generates a hash code based on on the x and y values.
    /// </summary>
    /// <returns>Hash code integer.</returns>
    public override int GetHashCode()
    {
        // XOR makes mirrored cells collide, for example (2,3) and (3,2) both hash to 1, and every
        // diagonal cell (n,n) hashes to 0. Dictionaries still work, but lookups among such cells
        // slow down.
        return m_x ^ m_y;
    }

    /// <summary>
    /// Gets this instance's x and y values as a vector2.
    /// </summary>
    /// <returns>Vector2 made up of x and y values.</returns>
    public Vector2 AsVector2()
    {
        return new Vector2(m_x, m_y);
    }

    /// <summary>
    /// Gets this instance's x and y values as a string.
    /// </summary>
    /// <returns>String that represents the x and y values.</returns>
    public override string ToString()
    {
        // Produces text such as "3x7".
        return string.Format("{0}x{1}", m_x, m_y);
    }
}
