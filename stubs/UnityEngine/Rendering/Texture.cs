// Stand-in for Unity's Texture and Texture2D: a size and, for an image loaded from bytes, those bytes; no pixels are decoded.
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    public class Texture2D : Texture
    {
        [SerializeField] private byte[] m_ImageData;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Unity 5's Texture2D.LoadImage: takes a PNG or JPEG file's bytes and the size from its header.
        // Other data is refused (false) and leaves the texture as it was.
        public bool LoadImage(byte[] data)
        {
            if (!ImageHeader.TryReadSize(data, out int w, out int h))
            {
                return false;
            }
            m_ImageData = (byte[])data.Clone();
            width = w;
            height = h;
            return true;
        }

        // The encoded bytes last loaded with LoadImage (null if none).
        internal byte[] ImageData
        {
            get { return m_ImageData; }
        }
    }

    // Reads the pixel size from a PNG (IHDR) or JPEG (start-of-frame) header.
    internal static class ImageHeader
    {
        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47
                && data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A
                && data[12] == (byte)'I' && data[13] == (byte)'H' && data[14] == (byte)'D' && data[15] == (byte)'R')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return width > 0 && height > 0;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                return readJpegSize(data, out width, out height);
            }
            return false;
        }

        // Walks the JPEG segments up to the first start-of-frame marker (C0-CF except C4, C8, CC).
        private static bool readJpegSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            int i = 2;
            while (i + 3 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    return false;
                }
                byte marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += 2;
                    continue;
                }
                if (marker == 0xD9 || marker == 0xDA)
                {
                    return false;
                }
                int length = (data[i + 2] << 8) | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (i + 8 >= data.Length)
                    {
                        return false;
                    }
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return width > 0 && height > 0;
                }
                if (length < 2)
                {
                    return false;
                }
                i += 2 + length;
            }
            return false;
        }
    }
}
