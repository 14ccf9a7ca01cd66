namespace PriviDor.CustomControl
{
    /// <summary>
    /// A cell of the flipping image grid; null coordinates mean no free cell.
    /// </summary>
    public class Cord
    {
        public byte? X { get; set; }
        public byte? Y { get; set; }
    }

    /// <summary>
    /// Tile size in the flipping image grid: one cell or two by two.
    /// </summary>
    public enum childType
    {
        small,
        big
    }
}
