    /// <summary>
    /// Encodes and prices numbers along the same tree layout as BitTreeDecoder, with root 1,
    /// children 2m and 2m+1, and Init resetting nodes 1 to 2^n - 1 to 1024 before use. Encode sends
    /// the most significant bit first; for n = 3 and symbol 5 it codes 1, 0, 1 through nodes 1, 3
    /// and 6. EncodeReverse and the static EncodeTree send the low bit first, and EncodeTree works
    /// on nodes offset by startIndex in a shared array. The three price methods walk the same paths
    /// summing BitModel prices in 1/64-bit units, predicting a matching encode's cost without
    /// touching the encoder.
    /// </summary>
    internal struct BitTreeEncoder
    {
        public BitTreeEncoder(int numBitLevels)
        {
            this.numBitLevels = numBitLevels;
            this.models = new BitModel[1 << numBitLevels];
        }

        public void Init()
        {
            for (uint i = 1u; i < 1 << this.numBitLevels; i += 1u)
            {
                this.models[i].Reset();
            }
        }

        public void Encode(RangeEncoder encoder, uint symbol)
        {
            uint m = 1u;
            int bitIndex = this.numBitLevels;
            while (bitIndex > 0)
            {
                bitIndex--;
                uint bit = symbol >> bitIndex & 1u;
                this.models[m].EncodeBit(encoder, bit);
                m = (m << 1 | bit);
            }
        }

        public void EncodeReverse(RangeEncoder encoder, uint symbol)
        {
            uint m = 1u;
            for (uint bitIndex = 0u; bitIndex < this.numBitLevels; bitIndex += 1u)
            {
                uint bit = symbol & 1u;
                this.models[m].EncodeBit(encoder, bit);
                m = (m << 1 | bit);
                symbol >>= 1;
            }
        }

        public uint GetPrice(uint symbol)
        {
            uint price = 0u;
            uint m = 1u;
            int bitIndex = this.numBitLevels;
            while (bitIndex > 0)
            {
                bitIndex--;
                uint bit = symbol >> bitIndex & 1u;
                price += this.models[m].GetPrice(bit);
                m = (m << 1) + bit;
            }
            return price;
        }

        public uint GetReversePrice(uint symbol)
        {
            uint price = 0u;
            uint m = 1u;
            for (int bitIndex = this.numBitLevels; bitIndex > 0; bitIndex--)
            {
                uint bit = symbol & 1u;
                symbol >>= 1;
                price += this.models[m].GetPrice(bit);
                m = (m << 1 | bit);
            }
            return price;
        }

        public static uint GetTreePrice(BitModel[] models, uint startIndex, int numBitLevels, uint symbol)
        {
            uint price = 0u;
            uint m = 1u;
            for (int bitIndex = numBitLevels; bitIndex > 0; bitIndex--)
            {
                uint bit = symbol & 1u;
                symbol >>= 1;
                price += models[startIndex + m].GetPrice(bit);
                m = (m << 1 | bit);
            }
            return price;
        }

        public static void EncodeTree(BitModel[] models, uint startIndex, RangeEncoder encoder, int numBitLevels, uint symbol)
        {
            uint m = 1u;
            for (int bitIndex = 0; bitIndex < numBitLevels; bitIndex++)
            {
                uint bit = symbol & 1u;
                models[startIndex + m].EncodeBit(encoder, bit);
                m = (m << 1 | bit);
                symbol >>= 1;
            }
        }

        private BitModel[] models;

        private int numBitLevels;
    }
