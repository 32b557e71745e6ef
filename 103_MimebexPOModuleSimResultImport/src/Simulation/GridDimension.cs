using System;


namespace Mimebex.PO.Module.SimResultImport.Simulation
{
    public class GridDimension
    {
        public int DivX
        {
            get; private set;           
        }
        public int DivY
        {
            get; private set;            
        }
        public int DivZ
        {
            get; private set;          
        }

        public GridDimension(int divX, int divY, int divZ)
        {
            this.DivX = divX;
            this.DivY = divY;
            this.DivZ = divZ;
        }
        
        /// <summary>
        /// Each layer holds DivX*DivY cells, so K is the layer the index falls in, and the
        /// remainder is split the same way into row J and place I: with DivX 10, DivY 5 and index
        /// 57, K is 2, the remainder 7 gives J 1 and I 7. Any zero division returns null instead of
        /// dividing by zero.
        /// </summary>
        public GridPosition GetPositionByIndex(int index)
        {
            if (DivX == 0 | DivY == 0 | DivZ == 0)
            { return null; }
            //ref: https://www.bitdegree.org/learn/python-3d-array
            int k = (int)Math.Ceiling((double)index / (double)(DivX * DivY));
            index -= (DivX * DivY) * (k - 1);
            // Rows of DivX cells fill a layer, so j counts rows and i is the place in the last one:
            // index 20 with DivX 10 gives j = 2 and i = 10.
            int j = (int)Math.Ceiling((double)index / (double)DivX);
            int i = index - DivX * (j - 1);
            return new GridPosition(i, j, k);
        }
    }

    public class GridPosition
    {
        public int I { get; private set; }
        public int J { get; private set; }
        public int K { get; private set; }

        public GridPosition(int i, int j, int k)
        {
            I = i;
            J = j;
            K = k;
        }
        
        public override string ToString()
        {
            string s = string.Empty;
            if (I > 0)
            {
                s = I.ToString();
            }
            else
            {
                return s;
            }
            if (J > 0)
            {
                s += $" {J}";
            }
            if (K > 0)
            {
                s += $" {K}";
            }
            return s;
        }
    }
}
