/*
 * Decodes PackBits-style run-length data from a pointer, an array or a reader into a new array of
 * a known decoded size.
 */
using System;

namespace CoreLib.Io
{
    public static class Compression
    {
        [CLSCompliant(false)]
        public unsafe static byte[] DecompressRLE(byte* data, int resultLength)
        {
            int rp = 0; //read position
            var result = new byte[resultLength];
            int wp = 0; //write position

            // The result array is pinned so literal bytes can be written through a pointer. A
            // packet longer than the remaining output throws IndexOutOfRangeException, but reads
            // from data are not bounds-checked, so the caller must supply enough input.
            fixed (byte* fdata = result) {
                while (resultLength > 0) {
                    int l = data[rp++];
                    if (l == 128) { } else {
                        if (l > 128) {
                            l = 257 - l;
                            if (l > resultLength) throw new IndexOutOfRangeException();
                            result.SetValues(data[rp++], wp, l);
                            wp += l;
                        } else {
                            l++;
                            if (l > resultLength) throw new IndexOutOfRangeException();
                            for (int i = 0; i < l; i++) fdata[wp++] = data[rp++];

                        }
                        resultLength -= l;
                    }
                }
            }
            return result;
        }

        public static byte[] DecompressRLE(byte[] data, int resultLength)
        {
            int rp = 0; //read position
            var result = new byte[resultLength];
            int wp = 0; //write position

            while (resultLength > 0) {
                int l = data[rp++];
                if (l == 128) { } else {
                    if (l > 128) {
                        l = 257 - l;
                        result.SetValues(data[rp++], wp, l);
                        wp += l;
                    } else {
                        // Array.Copy throws if a literal packet runs past the end of the input or
                        // the output.
                        Array.Copy(data, rp, result, wp, ++l);
                        wp += l;
                        rp += l;

                    }
                    resultLength -= l;
                }
            }
            return result;
        }

        public static byte[] DecompressRLE(ByteReader stream, int resultLength)
        {
            int rp = 0; //read position
            var result = new byte[resultLength];
            int wp = 0; //write position

            while (resultLength > 0) {
                // Reads packets straight from the reader, which ends up just after the last packet
                // used.
                int l = stream.ReadByte();
                if (l == 128) { } else {
                    if (l > 128) {
                        l = 257 - l;
                        result.SetValues(stream.ReadByte(), wp, l);
                        wp += l;
                    } else {
                        Array.Copy(stream.ReadBytes(++l), 0, result, wp, l);

                        wp += l;
                        rp += l;

                    }
                    resultLength -= l;
                }
            }
            return result;
        }
    }
}
