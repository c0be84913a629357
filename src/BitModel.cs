    /// <summary>
    /// Encoder-side twin of BitDecoder, where prob is an 11-bit estimate that the next bit is 0,
    /// starting at 1024 of 2048. EncodeBit narrows the shared RangeEncoder exactly as the decoder
    /// will: bit 0 keeps the lower (range &gt;&gt; 11) * prob part, and bit 1 adds that to low and
    /// keeps the rest. It then adapts prob by a 1/32 step and emits a byte through ShiftLow when
    /// range falls below 2^24. The static table gives a bit's cost in 1/64-bit units, indexed by
    /// probability &gt;&gt; 2. For example, index 256 (prob 1024) costs 64, one whole bit, and
    /// index 511 costs 0.
    /// </summary>
    internal struct BitModel
    {
        static BitModel()
        {
            BitModel.prices = new uint[512u];
            for (int level = 8; level >= 0; level--)
            {
                uint start = 1u << 9 - level - 1;
                for (uint end = 1u << 9 - level, index = start; index < end; index += 1u)
                {
                    BitModel.prices[index] = (uint)(level << 6) + (end - index << 6 >> 9 - level - 1);
                }
            }
        }

        public void Reset()
        {
            this.prob = 1024u;
        }

        public void Update(uint bit)
        {
            if (bit == 0u)
            {
                this.prob += 2048u - this.prob >> 5;
                return;
            }
            this.prob -= this.prob >> 5;
        }

        public void EncodeBit(RangeEncoder encoder, uint bit)
        {
            uint bound = (encoder.range >> 11) * this.prob;
            if (bit == 0u)
            {
                encoder.range = bound;
                this.prob += 2048u - this.prob >> 5;
            }
            else
            {
                encoder.low += bound;
                encoder.range -= bound;
                this.prob -= this.prob >> 5;
            }
            if (encoder.range < 16777216u)
            {
                encoder.range <<= 8;
                encoder.ShiftLow();
            }
        }

        public uint GetPrice(uint bit)
        {
            return BitModel.prices[(((int)(this.prob - bit) ^ (int)(-(int)bit)) & 2047) >> 2];
        }

        public uint GetPriceZero()
        {
            return BitModel.prices[this.prob >> 2];
        }

        public uint GetPriceOne()
        {
            return BitModel.prices[2048u - this.prob >> 2];
        }

        private uint prob;

        private static uint[] prices;
    }
