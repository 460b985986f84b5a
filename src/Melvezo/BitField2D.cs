namespace Melvezo
{
    public class BitField2D
    {
        public int Width => width;

        public int Height => height;

        public PointI Size => new PointI(width, height);

        public int CellCount => width * height;

        public int FirstIndex => bitField.First;

        public int LastIndex => bitField.Last;

        public bool this[int x, int y]
        {
            get
            {
                return Get(x, y);
            }
            set
            {
                // No bounds check on x: an x past Width silently addresses a cell of the next row.
                bitField[y * width + x] = value;
            }
        }

        public uint[] Data => bitField.Data;

        private int width;

        private int height;

        private BitField bitField;

        public BitField2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.bitField = new BitField(this.CellCount);
        }

        public BitField2D(BitField2D other)
        {
            this.width = other.width;
            this.height = other.height;
            this.bitField = new BitField(other.bitField);
        }

        public void ResetAll()
        {
            this.bitField.ResetAll();
        }

        public void SetAll()
        {
            this.bitField.SetAll();
        }

        public bool Get(int x, int y)
        {
            return this.bitField.Get(y * this.width + x);
        }

        public void Set(int x, int y)
        {
            this.bitField.Set(y * this.width + x);
        }

        public void Reset(int x, int y)
        {
            this.bitField.Reset(y * this.width + x);
        }

        public bool Toggle(int x, int y)
        {
            return this.bitField.Toggle(y * this.width + x);
        }

        /// <summary>
        /// Returns false and leaves this grid unchanged when the sizes differ.
        /// </summary>
        public bool CopyFrom(BitField2D other)
        {
            if (this.width != other.width || this.height != other.height)
            {
                return false;
            }
            this.bitField.CopyFrom(other.bitField);
            return true;
        }

        public void ResultOfNot(BitField2D other)
        {
            this.bitField.ResultOfNot(other.bitField);
        }

        /// <summary>
        /// Unlike the offset overloads, these work on the whole backing field and need the operands
        /// to have the same size.
        /// </summary>
        public void ResultOfAnd(BitField2D left, BitField2D right)
        {
            this.bitField.ResultOfAnd(left.bitField, right.bitField);
        }

        public void ResultOfOr(BitField2D left, BitField2D right)
        {
            this.bitField.ResultOfOr(left.bitField, right.bitField);
        }

        public void ResultOfXor(BitField2D left, BitField2D right)
        {
            this.bitField.ResultOfXor(left.bitField, right.bitField);
        }

        /// <summary>
        /// Clips other, placed with its top-left at (offsetX, offsetY), to this grid; cells outside
        /// the overlap are left unchanged, even though AND with nothing might suggest clearing.
        /// </summary>
        public void ResultOfAnd(int offsetX, int offsetY, BitField2D other)
        {
            int minX = UnityEngine.Mathf.Max(0, offsetX);
            int maxX = UnityEngine.Mathf.Min(this.width, offsetX + other.width);
            int minY = UnityEngine.Mathf.Max(0, offsetY);
            int maxY = UnityEngine.Mathf.Min(this.height, offsetY + other.height);
            for (int y = minY; y < maxY; y++)
            {
                int otherY = y - offsetY;
                for (int x = minX; x < maxX; x++)
                {
                    int otherX = x - offsetX;
                    this.bitField[y * this.width + x] = (this.bitField[y * this.width + x] && other.bitField[otherY * other.width + otherX]);
                }
            }
        }

        public void ResultOfOr(int offsetX, int offsetY, BitField2D other)
        {
            int minX = UnityEngine.Mathf.Max(0, offsetX);
            int maxX = UnityEngine.Mathf.Min(this.width, offsetX + other.width);
            int minY = UnityEngine.Mathf.Max(0, offsetY);
            int maxY = UnityEngine.Mathf.Min(this.height, offsetY + other.height);
            for (int y = minY; y < maxY; y++)
            {
                int otherY = y - offsetY;
                for (int x = minX; x < maxX; x++)
                {
                    int otherX = x - offsetX;
                    this.bitField[y * this.width + x] = (this.bitField[y * this.width + x] || other.bitField[otherY * other.width + otherX]);
                }
            }
        }

        /// <summary>
        /// Word-wise form of ResultOfOr that combines a whole overlapping row at once, so the
        /// overlap width must be at most 32 cells.
        /// </summary>
        public void ResultOfOr2(int offsetX, int offsetY, BitField2D other)
        {
            int minX = UnityEngine.Mathf.Max(0, offsetX);
            int maxX = UnityEngine.Mathf.Min(this.width, offsetX + other.width);
            int spanWidth = maxX - minX;
            // A grid placed fully left or right of this one has no overlap; returning here also
            // keeps GetBits from being called with an empty span.
            if (spanWidth <= 0)
            {
                return;
            }
            int minY = UnityEngine.Mathf.Max(0, offsetY);
            int maxY = UnityEngine.Mathf.Min(this.height, offsetY + other.height);
            int otherStartX = minX - offsetX;
            int otherEndX = maxX - offsetX;
            for (int y = minY; y < maxY; y++)
            {
                int otherY = y - offsetY;
                this.SetBits(minX, maxX, y, this.GetBits(minX, maxX, y) | other.GetBits(otherStartX, otherEndX, otherY));
            }
        }

        public void ResultOfXor(int offsetX, int offsetY, BitField2D other)
        {
            int minX = UnityEngine.Mathf.Max(0, offsetX);
            int maxX = UnityEngine.Mathf.Min(this.width, offsetX + other.width);
            int minY = UnityEngine.Mathf.Max(0, offsetY);
            int maxY = UnityEngine.Mathf.Min(this.height, offsetY + other.height);
            for (int y = minY; y < maxY; y++)
            {
                int otherY = y - offsetY;
                for (int x = minX; x < maxX; x++)
                {
                    int otherX = x - offsetX;
                    this.bitField[y * this.width + x] = (this.bitField[y * this.width + x] != other.bitField[otherY * other.width + otherX]);
                }
            }
        }

        /// <summary>
        /// Returns the x of the first set cell in startX..endX-1 of the row, or endX when none is
        /// set. The range must fit in one 32-bit read of GetBits.
        /// </summary>
        public int ScanHorizon2(int startX, int endX, int row)
        {
            uint bits = this.GetBits(startX, endX, row);
            // With no set bit the leading-zero count is 32 or more, so Min clamps the result to
            // endX.
            return UnityEngine.Mathf.Min(startX + IntExtMethod.CountLeadingZeroes((int)bits), endX);
        }

        /// <summary>
        /// Reads cells startX..endX-1 of a row as one word, first cell in the most significant bit,
        /// so the span must be 1 to 32 cells. Example: width 40, row 1, startX 0, endX 8 gives
        /// cells 40..47, which sit in word 1 at shift 8.
        /// </summary>
        private uint GetBits(int startX, int endX, int row)
        {
            int rowStart = row * this.width;
            int first = rowStart + startX;
            int last = rowStart + endX - 1;
            int firstWord = first / 32;
            int lastWord = last / 32;
            int shift = first % 32;
            // tailShift keeps bits from the word's top down to the last cell's bit; together with
            // headMask it selects exactly the span.
            int tailShift = 31 - last % 32;
            uint headMask = 4294967295u >> shift;
            uint tailMask = 4294967295u << tailShift;
            if (firstWord != lastWord)
            {
                uint high = (this.Data[firstWord] & headMask) << shift;
                // Only the two-word path runs when the span crosses a word boundary, so shift is
                // never 0 here and the right shift by 32 - shift stays below 32.
                uint low = (this.Data[lastWord] & tailMask) >> 32 - shift;
                return high | low;
            }
            uint mask = headMask & tailMask;
            return (this.Data[firstWord] & mask) << shift;
        }

        /// <summary>
        /// Writes the top endX - startX bits of value into the row span and leaves every other cell
        /// of the touched words unchanged.
        /// </summary>
        private void SetBits(int startX, int endX, int row, uint value)
        {
            int rowStart = row * this.width;
            int first = rowStart + startX;
            int last = rowStart + endX - 1;
            int shift = first % 32;
            int tailShift = 31 - last % 32;
            uint headMask = 4294967295u >> shift;
            uint tailMask = 4294967295u << tailShift;
            int firstWord = first / 32;
            int lastWord = last / 32;
            if (firstWord != lastWord)
            {
                uint high = value >> shift;
                // Bits beyond the span fall outside tailMask's cleared part only if value has
                // zeros past the span; GetBits results satisfy this.
                uint low = value << 32 - shift;
                this.Data[firstWord] = (this.Data[firstWord] & ~headMask | high);
                this.Data[lastWord] = (this.Data[lastWord] & ~tailMask | low);
                return;
            }
            value >>= shift;
            uint keepMask = ~(headMask & tailMask);
            this.Data[firstWord] = ((this.Data[firstWord] & keepMask) | value);
        }
    }
}
