/*
 * Declares turning an object into a byte array and back; reading the bytes also takes functions
 * that each map a string to a Type.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IBinaryFormatter
    {
        byte[] Serialize(object objectToSerialize);

        object Deserialize(byte[] data, IEnumerable<Func<string, Type>> typeMappers);
    }
}
