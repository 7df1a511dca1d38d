/*
 * Generic request envelope with public fields. Dispose is empty, so disposing releases nothing and
 * leaves every field as it was.
 */
using System;

namespace ResourceManagement.Models
{
    public class ServiceRequest<T> : IDisposable
    {
        public string AuthenticationToken;
        public string ClientTag;
        public T Data;
        public string RequestId;
        public byte[] SessionToken;

        public void Dispose()
        {
        }
    }
}
