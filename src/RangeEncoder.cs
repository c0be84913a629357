    /*
     * Writes the arithmetic-coded output, where low is the start of the current interval and range
     * is its width. The bit models add to low and shrink range, and ShiftLow moves the top byte of
     * low out. Calls go SetStream, Init, the encoding calls, then FlushData, whose five shifts
     * push the remaining bytes of low out.
     */
    using System.IO;

    internal sealed class RangeEncoder
    {
        public RangeEncoder()
        {
        }

        public void SetStream(Stream stream)
        {
            this.stream = stream;
        }

        public void ReleaseStream()
        {
            this.stream = null;
        }

        public void Init()
        {
            this.startPosition = this.stream.Position;
            this.low = 0uL;
            this.range = uint.MaxValue;
            // Counting one pending byte of value 0 from the start makes the first write an extra
            // leading byte, which the decoder's Init reads and shifts out.
            this.cacheSize = 1u;
            this.cache = 0;
        }

        public void FlushData()
        {
            for (int i = 0; i < 5; i++)
            {
                this.ShiftLow();
            }
        }

        public void FlushStream()
        {
            this.stream.Flush();
        }

        public void CloseStream()
        {
            this.stream.Close();
        }

        public void Encode(uint start, uint size, uint total)
        {
            this.low += start * (this.range /= total);
            this.range *= size;
            while (this.range < 16777216u)
            {
                this.range <<= 8;
                this.ShiftLow();
            }
        }

        /// <summary>
        /// A top byte of 0xFF could still change if a later addition carries past bit 32, so it is
        /// held back by counting it in cacheSize. When the top byte is below 0xFF or a carry has
        /// arrived, the held byte plus the carry is written, followed by the counted 0xFF bytes,
        /// which become 0x00 under a carry.
        /// </summary>
        public void ShiftLow()
        {
            if ((uint)this.low < 4278190080u || (uint)(this.low >> 32) == 1u)
            {
                byte temp = this.cache;
                uint remaining;
                do
                {
                    this.stream.WriteByte((byte)(temp + (this.low >> 32)));
                    temp = 255;
                    this.cacheSize = (remaining = this.cacheSize - 1u);
                } while (remaining != 0u);
                this.cache = (byte)((uint)this.low >> 24);
            }
            this.cacheSize += 1u;
            // Keeps the low 24 bits and moves them up one byte, dropping both the written byte and
            // any carry.
            this.low = (uint)this.low << 8;
        }

        public void EncodeDirectBits(uint value, int numTotalBits)
        {
            int bitIndex = numTotalBits - 1;
            while (bitIndex >= 0)
            {
                this.range >>= 1;
                if ((value >> bitIndex & 1u) == 1u)
                {
                    this.low += this.range;
                }
                if (this.range < 16777216u)
                {
                    this.range <<= 8;
                    this.ShiftLow();
                }
                bitIndex--;
            }
        }

        public void EncodeBit(uint size0, int numTotalBits, uint symbol)
        {
            uint newBound = (this.range >> numTotalBits) * size0;
            if (symbol == 0u)
            {
                this.range = newBound;
            }
            else
            {
                this.low += newBound;
                this.range -= newBound;
            }
            while (this.range < 16777216u)
            {
                this.range <<= 8;
                this.ShiftLow();
            }
        }

        public long GetProcessedSize()
        {
            // Counts the bytes written since Init, plus the bytes still held in cacheSize, plus 4
            // for the part of low not yet shifted out.
            return this.cacheSize + this.stream.Position - this.startPosition + 4L;
        }

        private Stream stream;

        public ulong low;

        public uint range;

        private uint cacheSize;

        private byte cache;

        private long startPosition;
    }
