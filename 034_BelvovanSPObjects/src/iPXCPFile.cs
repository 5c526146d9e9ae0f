/*
 * Files: content can be read as a stream or a byte array and written back as bytes. Each file also
 * reports existence, its backing item, length, name, modification time, author and editor names,
 * URL and checkout state. The collection adds files from bytes or from a stream, with an overwrite
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Belvovan.SPObjects
{
    public interface IxcCPFile
    {
        /// <summary>
        /// OpenBinaryStream returns a Stream, while OpenBinary returns the whole content as one
        /// array.
        /// </summary>
        Stream OpenBinaryStream();
        byte[] OpenBinary();
        void SaveBinary(byte[] file);
        Boolean Exists { get; }
        IxcCPListItem Item { get; }
        long Length { get; }
        string Name { get; }
        /// <summary>
        /// The same property name also appears on IxcCPListItem.
        /// </summary>
        DateTime TimeLastModifiedOrMinimum { get; }
        string AuthorName { get; }
        string ModifiedByName { get; }
        string Url { get; }
        Boolean IsCheckOutRequired { get; }
        string CheckOutStatus { get; }
    }

    public interface IxcCPFileCollection : IEnumerable<IxcCPFile>
    {
        /// <summary>
        /// overwrite decides what happens when urlOfFile already names a file.
        /// </summary>
        IxcCPFile Add(string urlOfFile, byte[] file, bool overwrite);
        IxcCPFile Add(string urlOfFile, Stream file, bool overwrite);
    }
}
