/*
 * Round-trips a stream through the range coder. For each symbol every kind of encoder call is made
 * in a fixed order, forty times over the symbol list; then matching decoder calls read the
 * sequence back in the same order, and each must give the value that was encoded. A second test
 * checks that adaptive prices fall for values that were encoded: a bit model after ten zeros, a
 * bit tree after twenty 5s and a shared-array tree after twenty 6s.
 */
using System.IO;
using Xunit;

public sealed class RangeCoderTests
{
    /// <summary>
    /// Every symbol fits in five bits (0 to 31), the width of the trees and of the direct bits.
    /// </summary>
    private static readonly uint[] Symbols = { 0, 31, 5, 17, 9, 22, 1, 30 };

    [Fact]
    public void TheDecodersReadBackWhatTheEncodersWrote()
    {
        MemoryStream stream = new MemoryStream();
        RangeEncoder encoder = new RangeEncoder();
        encoder.SetStream(stream);
        encoder.Init();
        // The elements are never constructed and Reset is called on the array slot itself, which
        // works only because BitModel is a struct whose state lives in the array.
        BitModel[] bits = new BitModel[1];
        bits[0].Reset();
        BitTreeEncoder tree = new BitTreeEncoder(5);
        tree.Init();
        BitTreeEncoder reverse = new BitTreeEncoder(5);
        reverse.Init();
        BitModel[] shared = new BitModel[20];
        for (int i = 0; i < shared.Length; i++)
        {
            shared[i].Reset();
        }
        for (int round = 0; round < 40; round++)
        {
            foreach (uint symbol in RangeCoderTests.Symbols)
            {
                bits[0].EncodeBit(encoder, symbol & 1);
                tree.Encode(encoder, symbol);
                reverse.EncodeReverse(encoder, symbol);
                // Only the low four bits go through the shared-array tree, e.g. 17 & 15 = 1; the
                // decoder must use the same array offset 3 and depth 4.
                BitTreeEncoder.EncodeTree(shared, 3, encoder, 4, symbol & 15);
                encoder.EncodeDirectBits(symbol, 5);
                // The decoder must read this bit with the same two constants; symbol >> 4 is 0 or
                // 1 here, e.g. 22 >> 4 = 1 and 9 >> 4 = 0.
                encoder.EncodeBit(600, 11, symbol >> 4);
                // The value is symbol % 7, e.g. 30 % 7 = 2, and the decoder is given the same 1
                // and 7.
                encoder.Encode(symbol % 7, 1, 7);
            }
        }
        // Called once after all symbols, before the stream is rewound for reading.
        encoder.FlushData();

        stream.Position = 0;
        RangeDecoder decoder = new RangeDecoder();
        // The decoder side has its own models, reset the same way, so both sides adapt alike,
        // provided the calls come in exactly the encoding order.
        decoder.Init(stream);
        BitDecoder[] bitDecoders = new BitDecoder[1];
        bitDecoders[0].Reset();
        BitTreeDecoder treeDecoder = new BitTreeDecoder(5);
        treeDecoder.Init();
        BitTreeDecoder reverseDecoder = new BitTreeDecoder(5);
        reverseDecoder.Init();
        BitDecoder[] sharedDecoders = new BitDecoder[20];
        for (int i = 0; i < sharedDecoders.Length; i++)
        {
            sharedDecoders[i].Reset();
        }
        for (int round = 0; round < 40; round++)
        {
            foreach (uint symbol in RangeCoderTests.Symbols)
            {
                Assert.Equal(symbol & 1, bitDecoders[0].Decode(decoder));
                Assert.Equal(symbol, treeDecoder.Decode(decoder));
                Assert.Equal(symbol, reverseDecoder.DecodeReverse(decoder));
                Assert.Equal(symbol & 15, BitTreeDecoder.DecodeTree(sharedDecoders, 3, decoder, 4));
                Assert.Equal(symbol, decoder.DecodeDirectBits(5));
                Assert.Equal(symbol >> 4, decoder.DecodeBit(600, 11));
                // GetThreshold yields the encoded value, which must equal symbol % 7. Decode is
                // then called with that value and the same 1 and 7 the encoder used, before the
                // next symbol is read.
                uint threshold = decoder.GetThreshold(7);
                Assert.Equal(symbol % 7, threshold);
                decoder.Decode(threshold, 1, 7);
            }
        }
    }

    [Fact]
    public void ALikelierBitCostsLess()
    {
        BitModel model = new BitModel();
        model.Reset();
        // A freshly reset model prices 0 and 1 the same.
        Assert.Equal(model.GetPrice(0), model.GetPrice(1));
        for (int i = 0; i < 10; i++)
        {
            model.Update(0);
        }
        Assert.True(model.GetPrice(0) < model.GetPrice(1));
        Assert.Equal(model.GetPriceZero(), model.GetPrice(0));
        Assert.Equal(model.GetPriceOne(), model.GetPrice(1));

        RangeEncoder encoder = new RangeEncoder();
        encoder.SetStream(new MemoryStream());
        encoder.Init();
        BitTreeEncoder tree = new BitTreeEncoder(3);
        tree.Init();
        BitModel[] shared = new BitModel[8];
        for (int i = 0; i < shared.Length; i++)
        {
            shared[i].Reset();
        }
        for (int i = 0; i < 20; i++)
        {
            tree.Encode(encoder, 5);
            BitTreeEncoder.EncodeTree(shared, 0, encoder, 3, 6);
        }
        // After twenty 5s (101 in three bits), 5 must price below 2 (010), which differs from it
        // in every bit.
        Assert.True(tree.GetPrice(5) < tree.GetPrice(2));
        Assert.True(tree.GetReversePrice(5) < tree.GetReversePrice(2));
        // The shared-array tree saw 6 (110) twenty times, so 6 must be cheaper than 1 (001).
        Assert.True(BitTreeEncoder.GetTreePrice(shared, 0, 3, 6) < BitTreeEncoder.GetTreePrice(shared, 0, 3, 1));
    }
}
