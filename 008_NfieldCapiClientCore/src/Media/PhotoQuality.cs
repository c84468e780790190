using System;
using System.Diagnostics.CodeAnalysis;
using TordeRia;

namespace Nfield.Capi.Client.Core.Media
{
    /// <summary>
    /// Lossy compression level for JPEG photos.
    /// </summary>
    public struct PhotoQuality : IEquatable<PhotoQuality>
    {
        /// <summary>
        /// Zero only in default(PhotoQuality). Id and JpegQuality map it to Default, so an
        /// uninitialised value behaves as Low.
        /// </summary>
        private readonly int _id;
        private readonly int _jpegQuality;

        private PhotoQuality(int id, int jpegQuality)
        {
            _id = id;
            _jpegQuality = jpegQuality;
        }

        /// <summary>
        /// Low quality media quality level.  Highest lossy compression level applied.  Resulting 
        /// photo will have the smallest file size.
        /// </summary>
        //Java TextureView.compress requires values between 1 and 100
        public static readonly PhotoQuality Low = new PhotoQuality(1, 30);

        /// <summary>
        /// Medium quality photo quality level.  Medium lossy compression level applied. 
        /// </summary>
        public static readonly PhotoQuality Medium = new PhotoQuality(2, 60);

        /// <summary>
        /// High quality photo quality level.  Lowest lossy compression level applied. 
        /// Resulting photo will have the largest file size.
        /// </summary>
        public static readonly PhotoQuality High = new PhotoQuality(3, 90);

        /// <summary>
        /// Original quality photo quality level.  No compression applied. 
        /// </summary>
        public static readonly PhotoQuality Original = new PhotoQuality(4, 0);

        /// <summary>
        /// Default media quality level.  Value will be <see cref="Low"/>.
        /// </summary>
        public static readonly PhotoQuality Default = Low;

        /// <summary>
        /// The level of JPEG compression.  JPEG quality values range from 1 to 100 where 100 
        /// is the quality is the highest and least lossy.
        /// </summary>
        public int JpegQuality
        {
            // Default must stay declared after Low, because static initialisers run in textual
            // order and an earlier Default would be the zero value with quality 0. Original
            // reports 0, outside the 1 to 100 range of the other levels, to mean no compression.
            get { return _id == 0 ? Default._jpegQuality : _jpegQuality; }
        }

        private int Id
        {
            get { return _id == 0 ? Default._id : _id; }
        }

        /// <summary>
        /// Are the two specified <see cref="PhotoQuality"/> instances equal?
        /// </summary>
        /// <param name="other">The instance to compare to</param>
        /// <returns> true if equal, false otherwise</returns>
        public bool Equals(PhotoQuality other)
        {
            // Equality and hashing use only the id, so default(PhotoQuality) equals Low and shares
            // its hash code.
            return other.Id == Id;
        }

        /// <summary>
        /// Is the object (<paramref name="obj"/>) equal to this <see cref="PhotoQuality"/>?
        /// </summary>
        /// <param name="obj">The object to compare to</param>
        /// <returns> true if equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed PhotoQuality can be equal; null or any other type gives false.
            if (!(obj is PhotoQuality))
            {
                return false;
            }
            return Equals((PhotoQuality) obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing 
        /// algorithms and data structures like a hash table.
        /// </summary>
        /// <returns> A hash code for the current <see cref="System.Object"/>.</returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Are the two specified <see cref="PhotoQuality"/> instances equal?
        /// </summary>
        /// <param name="left">The instance on the left side of the comparison</param>
        /// <param name="right">The instance on the right side of the comparison</param>
        /// <returns> true if equal, false otherwise</returns>
        public static bool operator ==(PhotoQuality left, PhotoQuality right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Are the two specified <see cref="PhotoQuality"/> instances not equal?
        /// </summary>
        /// <param name="left">The instance on the left side of the comparison</param>
        /// <param name="right">The instance on the right side of the comparison</param>
        /// <returns> true if not equal, false otherwise</returns>
        public static bool operator !=(PhotoQuality left, PhotoQuality right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Parses the specified string for a <see cref="PhotoQuality"/> instance.
        /// </summary>
        /// <param name="input">A string containing the text representing a <see cref="PhotoQuality"/>.</param>
        /// <returns> A valid <see cref="PhotoQuality"/> instance.  WIll provide <see cref="Default"/>
        /// if invalid input provided.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "FxCop does not understand that validating occurs.")]
        public static explicit operator PhotoQuality(string input)
        {
            // Matching is case-insensitive, so "medium" and "MEDIUM" both give Medium. Empty or
            // unrecognised text gives Default rather than an exception.
            if (input.IsNullOrEmpty())
            {
                return Default;
            }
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

        /// <summary>Returns the name of this quality level.</summary>
        /// <returns>
        /// The name of the quality level.
        /// </returns>
        public override string ToString()
        {
            // The zero value compares equal to Low, so it prints "Low".
            if (this == Low)
            {
                return "Low";
            }
            if (this == Medium)
            {
                return "Medium";
            }
            if (this == High)
            {
                return "High";
            }
            if (this == Original)
            {
                return "Original";
            }
            return Default.ToString();
        }
    }
}
