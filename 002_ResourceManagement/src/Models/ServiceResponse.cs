/*
 * Generic reply envelope with public fields. TotalRecords is a long and Message is a string, and
 * Dispose does nothing.
 */
using System;

namespace ResourceManagement.Models
{
    public class ServiceResponse<T> : IDisposable
    {
        public string AcknowledgeType;
        public T Data;
        public string Message;
        public string MessageType;
        public string ResponseId;
        public byte[] SessionToken;
        public long TotalRecords;

        public void Dispose()
        {
        }
    }
}
