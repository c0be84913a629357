    /// <summary>
    /// Decodes a fixed-width number bit by bit through a binary tree of BitDecoder contexts kept in
    /// one array, where node m has children 2m and 2m+1 and indexes 1 to 2^n - 1 are used. Init
    /// must come before decoding, since new array slots start with prob 0. Decode reads the most
    /// significant bit first and strips the leading 1 at the end. With n = 3 and bits 1, 0, 1, m
    /// runs 1, 3, 6, 13, and 13 - 8 = 5. DecodeReverse and the static DecodeTree place each bit
    /// from the low end, and DecodeTree offsets nodes by startIndex in a shared array.
    /// </summary>
    internal struct BitTreeDecoder
    {
        public BitTreeDecoder(int numBitLevels)
        {
            this.numBitLevels = numBitLevels;
            this.models = new BitDecoder[1 << numBitLevels];
        }

        public void Init()
        {
            for (uint i = 1u; i < 1 << this.numBitLevels; i += 1u)
            {
                this.models[i].Reset();
            }
        }

        public uint Decode(RangeDecoder decoder)
        {
            uint m = 1u;
            for (int bitIndex = this.numBitLevels; bitIndex > 0; bitIndex--)
            {
                m = (m << 1) + this.models[m].Decode(decoder);
            }
            return m - (1u << this.numBitLevels);
        }

        public uint DecodeReverse(RangeDecoder decoder)
        {
            uint m = 1u;
            uint symbol = 0u;
            for (int bitIndex = 0; bitIndex < this.numBitLevels; bitIndex++)
            {
                uint bit = this.models[m].Decode(decoder);
                m <<= 1;
                m += bit;
                symbol |= bit << bitIndex;
            }
            return symbol;
        }

        public static uint DecodeTree(BitDecoder[] models, uint startIndex, RangeDecoder decoder, int numBitLevels)
        {
            uint m = 1u;
            uint symbol = 0u;
            for (int bitIndex = 0; bitIndex < numBitLevels; bitIndex++)
            {
                uint bit = models[startIndex + m].Decode(decoder);
                m <<= 1;
                m += bit;
                symbol |= bit << bitIndex;
            }
            return symbol;
        }

        private BitDecoder[] models;

        private int numBitLevels;
    }
