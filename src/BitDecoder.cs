    /// <summary>
    /// Decodes one binary symbol at a time against an adaptive 11-bit probability that the bit is
    /// 0, where 2048 means certainty and Reset sets the midpoint 1024. Decode splits the shared
    /// RangeDecoder's range at (range &gt;&gt; 11) * prob. It returns 0 below the split and 1 above
    /// it, moves prob toward the decoded bit by a 1/32 step, and pulls in one input byte once range
    /// drops below 2^24. UpdateModel applies the same adaptation with a caller-chosen shift but
    /// decodes nothing.
    /// </summary>
    internal struct BitDecoder
    {
        public void Reset()
        {
            this.prob = 1024u;
        }

        public void UpdateModel(int numMoveBits, uint symbol)
        {
            if (symbol == 0u)
            {
                this.prob += 2048u - this.prob >> numMoveBits;
                return;
            }
            this.prob -= this.prob >> numMoveBits;
        }

        public uint Decode(RangeDecoder decoder)
        {
            uint bound = (decoder.range >> 11) * this.prob;
            if (decoder.code < bound)
            {
                decoder.range = bound;
                this.prob += 2048u - this.prob >> 5;
                if (decoder.range < 16777216u)
                {
                    decoder.code = (decoder.code << 8 | (byte)decoder.inStream.ReadByte());
                    decoder.range <<= 8;
                }
                return 0u;
            }
            decoder.range -= bound;
            decoder.code -= bound;
            this.prob -= this.prob >> 5;
            if (decoder.range < 16777216u)
            {
                decoder.code = (decoder.code << 8 | (byte)decoder.inStream.ReadByte());
                decoder.range <<= 8;
            }
            return 1u;
        }

        private uint prob;
    }
