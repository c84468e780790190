/*
 * Fixed photo quality levels, each pairing an id with a JPEG quality value and compared by id
 * alone. The zero-initialised struct has id 0 and behaves like Default, which is Low: its
 * JpegQuality is 30, it equals Low and it prints "Low". Strings convert without regard to letter
 * case, and empty or unknown text falls back to Default.
 */
using TordeRia;
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public struct PhotoQuality : IEquatable<PhotoQuality>
    {
        public static readonly PhotoQuality Low =       new PhotoQuality(id: 1, jpegQuality:  30);
        public static readonly PhotoQuality Medium =    new PhotoQuality(id: 2, jpegQuality:  60);
        public static readonly PhotoQuality High =      new PhotoQuality(id: 3, jpegQuality:  90);
        /// <summary>
        /// A JPEG quality of 0 is never used for compressing, since ImageCompressor returns early
        /// for Original.
        /// </summary>
        public static readonly PhotoQuality Original =  new PhotoQuality(id: 4, jpegQuality:   0);
        public static readonly PhotoQuality Default =   Low;

        private readonly int _id;
        private readonly int _jpegQuality;

        private PhotoQuality(int id, int jpegQuality)
        {
            _id = id;
            _jpegQuality = jpegQuality;
        }

        /// <summary>
        /// These fallbacks for id 0 make default(PhotoQuality) act as Low in equality, hashing,
        /// ToString and JpegQuality.
        /// </summary>
        public int JpegQuality => (_id == 0) ? Default._jpegQuality : _jpegQuality;
        private int Id => (_id == 0) ? Default._id : _id;

        public bool Equals(PhotoQuality other)
        {
            return other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PhotoQuality))
                return false;
            else
                return Equals((PhotoQuality)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static bool operator ==(PhotoQuality left, PhotoQuality right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PhotoQuality left, PhotoQuality right)
        {
            return !(left == right);
        }

        public static explicit operator PhotoQuality(string input)
        {
            return FromString(input);
        }

        public static PhotoQuality FromString(string input)
        {
            if (input.IsNullOrEmpty())
                return Default;

            // ToUpperInvariant makes "high", "High" and "HIGH" all give High, while text such as
            // "Best" gives Default.
            switch (input.ToUpperInvariant())
            {
                case "LOW":
                    return Low;
                case "MEDIUM":
                    return Medium;
                case "HIGH":
                    return High;
                case "ORIGINAL":
                    return Original;
                default:
                    return Default;
            }
        }

        public override string ToString()
        {
            if (this == Low)
                return "Low";
            if (this == Medium)
                return "Medium";
            if (this == High)
                return "High";
            if (this == Original)
                return "Original";
            return Default.ToString();
        }
    }
}
