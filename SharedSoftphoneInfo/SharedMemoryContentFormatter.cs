/*
 * Converts SharedMemoryContent to and from a line-based text layout in a stream, one value per
 * line, with both directions using the UTF-16 encoding from GetEncoding. Serialize writes a header
 * line, then a count followed by that many handle names, then a count of client entries, each
 * written as key, id, reference count, value count and alternating key and value lines.
 * Deserialize reads the same lines in the same order, so the two methods must change together.
 * Numbers and Guids are parsed with Convert.ToInt32 and the Guid constructor, so a malformed line
 * throws instead of being skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// Memory mapped file content serializer/unserializer
    /// </summary>
    internal class SharedMemoryContentFormatter
    {
        /// <summary>
        /// MMF header string
        /// </summary>
        private const string HEADER_STRING = "FENLARIO_SHARED_MEMORY_VERSION1";

        /// <summary>
        /// Content serializer
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <param name="sharedMemoryContent"></param>
        public void Serialize(Stream serializationStream, SharedMemoryContent sharedMemoryContent)
        {
            // The writer is flushed but not disposed, so the stream stays open for the caller;
            // bytes left past the end of this write from an earlier, longer write are never
            // reached, because Deserialize reads only as many lines as the counts say.
            StreamWriter streamWriter = new StreamWriter(serializationStream, GetEncoding());

            // Serialize the content of the memory mapped file
            streamWriter.WriteLine(HEADER_STRING);

            // EventTriggerHandleNames
            streamWriter.WriteLine(sharedMemoryContent.EventTriggerHandleNames.Count.ToString());
            foreach (string curStr in sharedMemoryContent.EventTriggerHandleNames)
            {
                streamWriter.WriteLine(curStr);
            }

            // SharedDataCollection count
            streamWriter.WriteLine(sharedMemoryContent.SharedDataCollection.Count.ToString());
            foreach (KeyValuePair<Guid, SerializedSharedData> pair in sharedMemoryContent.SharedDataCollection)
            {
                // dictionary Key
                streamWriter.WriteLine(pair.Key.ToString());

                // session id (redundant of key)
                streamWriter.WriteLine(pair.Value.Id);

                // refcount
                streamWriter.WriteLine(pair.Value.ReferenceCount);

                // values count
                streamWriter.WriteLine(pair.Value.Values.Count);

                // and dictionary
                foreach (KeyValuePair<string, string> entry in pair.Value.Values)
                {
                    // Keys and values must not contain line breaks, since each is read back as
                    // exactly one line.
                    streamWriter.WriteLine(entry.Key);
                    streamWriter.WriteLine(entry.Value.ToString());
                }
            }
            // Pushes buffered text into the stream before returning, so the caller can close the
            // view without losing the tail.
            streamWriter.Flush();
        }

        /// <summary>
        /// Content unserializer
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <returns></returns>
        public SharedMemoryContent Deserialize(Stream serializationStream)
        {
            StreamReader streamReader = new StreamReader(serializationStream, GetEncoding());

            // check header 
            if (streamReader.ReadLine() != HEADER_STRING)
            {
                // A stream whose first line is not the header yields null; callers in
                // SharedMemoryFile then start a fresh, empty content.
                return null;
            }

            // Deserialize the content of the memory mapped file
            SharedMemoryContent sharedMemoryContent = new SharedMemoryContent();            

            // EventTriggerHandleNames
            int curObjectLength = Convert.ToInt32(streamReader.ReadLine());
            sharedMemoryContent.EventTriggerHandleNames = new List<string>();
            for (int i = 0; i < curObjectLength; i++)
            {
                string curStr = streamReader.ReadLine();
                sharedMemoryContent.EventTriggerHandleNames.Add(curStr);
            }

            // SharedDataCollection count
            sharedMemoryContent.SharedDataCollection = new Dictionary<Guid, SerializedSharedData>();
            // ReadLine returns null at the end of the stream and Convert.ToInt32(null) gives 0, so
            // a stream that ends here yields an empty collection.
            curObjectLength = Convert.ToInt32(streamReader.ReadLine());
            for (int i = 0; i < curObjectLength; i++)
            {
                // dictionary Key
                string curStr = streamReader.ReadLine();
                // Key and Id are read separately and may differ; only the key is used for lookup.
                Guid curGuid = new Guid(curStr);

                // session id (redundant of key)
                SerializedSharedData curData = new SerializedSharedData();
                curStr = streamReader.ReadLine();
                curData.Id = new Guid(curStr);

                // refcount
                curStr = streamReader.ReadLine();
                curData.ReferenceCount = Convert.ToInt32(curStr);

                // and values dictionary
                int valueCount = Convert.ToInt32(streamReader.ReadLine());
                for (int j = 0; j < valueCount; j++)
                {
                    string curKey = streamReader.ReadLine();
                    string curValue = streamReader.ReadLine();
                    // Indexer assignment: a repeated key keeps its last value instead of throwing.
                    curData.Values[curKey] = curValue;
                }
                sharedMemoryContent.SharedDataCollection[curGuid] = curData;
            }

            return sharedMemoryContent;
        }

        private static Encoding GetEncoding()
        {
            // Serialize and Deserialize must use the same encoding; UnicodeEncoding is
            // little-endian UTF-16.
            return new UnicodeEncoding();
        }
    }
}
