// Stand-in for the NSpeex library (not served on NuGet): a Speex decoder over Debian's libspeex (libspeex.so.1).
using System;
using System.Runtime.InteropServices;

namespace NSpeex
{
    public enum BandMode
    {
        /// <summary>
        /// Only the narrowband mode is defined in this stub, unlike NSpeex, which also offers
        /// wideband and ultra-wideband modes; its value 0 is passed straight to libspeex's mode
        /// lookup.
        /// </summary>
        Narrow
    }

    public class SpeexDecoder
    {
        const string Lib = "libspeex.so.1";
        const int SPEEX_SET_ENH = 0;
        const int SPEEX_GET_FRAME_SIZE = 3;

        [DllImport(Lib)] static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(Lib)] static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(Lib)] static extern int speex_decoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] static extern void speex_bits_init(IntPtr bits);
        [DllImport(Lib)] static extern void speex_bits_read_from(IntPtr bits, byte[] bytes, int len);
        [DllImport(Lib)] static extern int speex_bits_remaining(IntPtr bits);
        [DllImport(Lib)] static extern int speex_decode_int(IntPtr state, IntPtr bits, short[] output);

        IntPtr state;
        IntPtr bits = Marshal.AllocHGlobal(128);
        int frameSize;

        public SpeexDecoder(BandMode mode, bool enhanced)
        {
            state = speex_decoder_init(speex_lib_get_mode((int)mode));
            int enh = enhanced ? 1 : 0;
            speex_decoder_ctl(state, SPEEX_SET_ENH, ref enh);
            speex_decoder_ctl(state, SPEEX_GET_FRAME_SIZE, ref frameSize);
            speex_bits_init(bits);
        }

        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame)
        {
            byte[] input = new byte[inCount];
            Buffer.BlockCopy(inData, inOffset, input, 0, inCount);
            speex_bits_read_from(bits, input, inCount);
            short[] frame = new short[frameSize];
            int written = 0;
            while (outOffset + written + frameSize <= outData.Length && (lostFrame || speex_bits_remaining(bits) > 0))
            {
                if (speex_decode_int(state, lostFrame ? IntPtr.Zero : bits, frame) != 0)
                    break;
                Array.Copy(frame, 0, outData, outOffset + written, frameSize);
                written += frameSize;
            }
            return written;
        }
    }
}
