/*
 * Declares conversions between byte arrays and strings, string arrays, single chars and char
 * arrays. Each conversion is offered both with and without an explicit System.Text.Encoding, so
 * the parameterless forms leave the encoding to the implementation. Reads begin at startIndex
 * within the given byte array. One ToString pair also returns an index through the out parameter
 * nextStartIndex, which the ToStringArray forms do not offer.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Utilities
{
    /// <summary>
    /// An interface for operations on strings and bytes
    /// </summary>
    public interface IExtendedBitConverter
    {
        string[] ToStringArray(
            byte[] value,
            int startIndex);

        string[] ToStringArray(
            byte[] value,
            int startIndex,
            System.Text.Encoding encoding);

        string ToString(
            byte[] value,
            int startIndex);

        string ToString(
            byte[] value,
            int startIndex,
            System.Text.Encoding encoding);

        /// <summary>
        /// CA1021 is suppressed because this signature keeps an out parameter; MessageId "2#"
        /// points the suppression at parameter index 2, nextStartIndex.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        string ToString(
            byte[] value,
            int startIndex,
            out int nextStartIndex);

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        string ToString(
            byte[] value,
            int startIndex,
            out int nextStartIndex,
            System.Text.Encoding encoding);

        byte[] GetBytes(
            string value);

        byte[] GetBytes(
            string value,
            System.Text.Encoding encoding);

        byte[] GetBytes(
            string[] value);

        byte[] GetBytes(
            string[] value,
            System.Text.Encoding encoding);

        byte[] GetBytes(
            char value);

        byte[] GetBytes(
            char value,
            System.Text.Encoding encoding);

        byte[] GetBytes(
            char[] value);

        byte[] GetBytes(
            char[] value,
            System.Text.Encoding encoding);
    }
}
