using System;

namespace Mimebex.PO.FileReaders.Eclipse.Models
{
    /// <summary>
    /// Holds the grid size in cells along each of the three axes.
    /// </summary>
    public class EclipseDimension
    {
        public int DivX { get; private set; }

        public int DivY { get; private set; }

        public int DivZ { get; private set; }

        public EclipseDimension(int divX, int divY, int divZ)
        {
            DivX = divX;
            DivY = divY;
            DivZ = divZ;
        }

        /// <summary>
        /// Turns a 1-based index into a position; cells are numbered i fastest, then j, then k. With a
        /// 10×5 grid per layer, index 57 falls in layer k = 2, and the remaining index 7 gives i = 7
        /// and j = 1.
        /// </summary>
        public EclipsePosition GetPositionByIndex(int index)
        {
            if (DivX == 0 || DivY == 0 || DivZ == 0) { return null; }
            int k = (int)Math.Ceiling((double)index / (DivX * DivY));
            index -= DivX * DivY * (k - 1);
            int i = (index - 1) % DivX + 1;
            int j = (index - 1) / DivX + 1;
            return new EclipsePosition(i, j, k);
        }
    }
}
