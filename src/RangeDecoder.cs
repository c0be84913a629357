    /*
     * Reads the arithmetic-coded stream produced by RangeEncoder, holding the 32-bit code value
     * and the current interval width, range, in public fields that BitDecoder and the tree
     * decoders change directly. Init must run first, and each step refills one byte at a time
     * whenever range drops below 2^24. Three decoding styles share this state: adaptive bits
     * through BitDecoder, equal-probability bits through DecodeDirectBits, and frequency-table
     * symbols through GetThreshold followed by Decode.
     */
    using System;
    using System.IO;

    internal sealed class RangeDecoder
    {
        public RangeDecoder()
        {
        }

        public void Init(Stream stream)
        {
            this.inStream = stream;
            this.code = 0u;
            this.range = uint.MaxValue;
            // Five bytes fill the code, and the first is shifted out of the 32-bit value, matching
            // the extra leading byte the encoder writes.
            for (int i = 0; i < 5; i++)
            {
                this.code = (this.code << 8 | (byte)this.inStream.ReadByte());
            }
        }

        public void Detach()
        {
            this.inStream = null;
        }

        public void CloseStream()
        {
            this.inStream.Close();
        }

        public void Normalize()
        {
            while (this.range < 16777216u)
            {
                this.code = (this.code << 8 | (byte)this.inStream.ReadByte());
                this.range <<= 8;
            }
        }

        public void NormalizeIfNeeded()
        {
            if (this.range < 16777216u)
            {
                this.code = (this.code << 8 | (byte)this.inStream.ReadByte());
                this.range <<= 8;
            }
        }

        /// <summary>
        /// Divides range by total in place and returns the slot of the frequency table that code
        /// falls in. Decode must follow, since it relies on the divided range.
        /// </summary>
        public uint GetThreshold(uint total)
        {
            return this.code / (this.range /= total);
        }

        public void Decode(uint start, uint size, uint total)
        {
            this.code -= start * this.range;
            this.range *= size;
            this.Normalize();
        }

        public uint DecodeDirectBits(int numTotalBits)
        {
            uint currentRange = this.range;
            uint currentCode = this.code;
            uint result = 0u;
            for (int i = numTotalBits; i > 0; i--)
            {
                currentRange >>= 1;
                // t is 1 when code is below the halved range, because the unsigned subtraction
                // then wraps and sets the top bit. The decoded bit is 1 - t, and code is reduced
                // by range only for a 1.
                uint t = currentCode - currentRange >> 31;
                currentCode -= (currentRange & t - 1u);
                result = (result << 1 | 1u - t);
                if (currentRange < 16777216u)
                {
                    currentCode = (currentCode << 8 | (byte)this.inStream.ReadByte());
                    currentRange <<= 8;
                }
            }
            this.range = currentRange;
            this.code = currentCode;
            return result;
        }

        public uint DecodeBit(uint size, int numTotalBits)
        {
            uint bound = (this.range >> numTotalBits) * size;
            uint symbol;
            if (this.code < bound)
            {
                symbol = 0u;
                this.range = bound;
            }
            else
            {
                symbol = 1u;
                this.code -= bound;
                this.range -= bound;
            }
            this.Normalize();
            return symbol;
        }

        public uint range;

        public uint code;

        public Stream inStream;
    }
