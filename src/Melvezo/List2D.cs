using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Cells are stored row by row, so (x, y) is element y * width + x of the list.
    /// </summary>
    public class List2D<T> : List<T> where T : new()
    {
        public delegate T CreationFunction(int x, int y);

        public delegate void Enumerate2D(int x, int y);

        private int width;

        private int height;

        /// <summary>
        /// Setting Width or Height recreates every cell through SetSize.
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                SetSize(value, height);
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                SetSize(width, value);
            }
        }

        public PointI Size => new PointI(width, height);

        public T this[int x, int y]
        {
            get
            {
                return base[y * width + x];
            }
            set
            {
                base[y * width + x] = value;
            }
        }

        public T this[PointI pos]
        {
            get
            {
                return this[pos.X, pos.Y];
            }
            set
            {
                this[pos.X, pos.Y] = value;
            }
        }

        public List2D()
        {
        }

        public List2D(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Width and Height stay 0 here, so the 2D indexers cannot address these elements until
        /// SetSize replaces them.
        /// </summary>
        public List2D(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public List2D(int width, int height)
            : base(width * height)
        {
            SetSize(width, height);
        }

        public List2D(PointI size)
            : base(size.X * size.Y)
        {
            SetSize(size.X, size.Y);
        }

        /// <summary>
        /// Copies the element references or values and the dimensions; reference-type cells are
        /// shared with other.
        /// </summary>
        public List2D(List2D<T> other)
            : base((IEnumerable<T>)other)
        {
            width = other.width;
            height = other.height;
        }

        /// <summary>
        /// Any real size change discards all contents and refills with new instances, even when
        /// only one dimension grows. An equal size keeps the current cells.
        /// </summary>
        public void SetSize(int width, int height)
        {
            if (this.width == width && this.height == height)
            {
                return;
            }
            this.width = width;
            this.height = height;
            Clear();
            for (int i = 0; i < width * height; i++)
            {
                Add(Activator.CreateInstance<T>());
            }
        }

        /// <summary>
        /// Same as SetSize, but each cell is created by func with its own x and y, visited row by
        /// row.
        /// </summary>
        public void SetSize(int width, int height, CreationFunction func)
        {
            if (this.width == width && this.height == height)
            {
                return;
            }
            this.width = width;
            this.height = height;
            Clear();
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    Add(func(j, i));
                }
            }
        }

        public void SetSize(PointI size)
        {
            SetSize(size.X, size.Y);
        }

        /// <summary>
        /// Every cell receives the same data; for a reference type all cells then share one object.
        /// </summary>
        public void Fill(T data)
        {
            for (int i = 0; i < Count; i++)
            {
                base[i] = data;
            }
        }

        public int ToIndex(int x, int y)
        {
            return y * Width + x;
        }

        public int ToIndex(PointI pos)
        {
            return pos.Y * Width + pos.X;
        }

        public void FlipX()
        {
            // For an odd width the middle column stays in place. Example: width 5 swaps columns
            // 0-4 and 1-3.
            int half = width / 2;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < half; j++)
                {
                    int mirrored = width - 1 - j;
                    T val = this[j, i];
                    this[j, i] = this[mirrored, i];
                    this[mirrored, i] = val;
                }
            }
        }

        public void FlipY()
        {
            // For an odd height the middle row stays in place.
            int half = height / 2;
            for (int i = 0; i < half; i++)
            {
                int mirrored = height - 1 - i;
                for (int j = 0; j < width; j++)
                {
                    T val = this[j, i];
                    this[j, i] = this[j, mirrored];
                    this[j, mirrored] = val;
                }
            }
        }

        /// <summary>
        /// Visits x fastest within each row, matching the storage order.
        /// </summary>
        public void ForEach2D(Enumerate2D action)
        {
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    action(j, i);
                }
            }
        }
    }
}
