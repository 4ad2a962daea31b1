/*
 * Holds a three-integer position with read-write X, Y and Z, and projects it onto a
 * two-dimensional System.Drawing.Point.
 */
namespace Normetro.Frame.Common
{
    /// <summary>
    /// 位置信息
    /// </summary>
    public class Points
    {
        private int x;
        private int y;
        private int z;

        /// <summary>
        /// Leaves all three coordinates at zero.
        /// </summary>
        public Points()
        {
        }

        public Points(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public int X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        public int Y
        {
            get 
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        public int Z 
        {
            get
            {
                return this.z;
            }
            set
            {
                this.z = value;
            }
        }

        /// <summary>
        /// Drops Z and builds a new Point from the current x and y on every read, so changing the
        /// returned Point does not change this object.
        /// </summary>
        public System.Drawing.Point Point
        {
            get 
            {
                return new System.Drawing.Point(x, y);
            }
        }

    }
}
