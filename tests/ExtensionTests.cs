using System;
using System.Reflection;

using TcHmiSrv.Versioning;
using Xunit;

namespace ADSCommunicationExtension.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void AssemblyCarriesApiVersion()
        {
            var version = typeof(ADSCommunicationExtension).Assembly.GetCustomAttribute<ApiVersionAttribute>();

            Assert.Equal("TcHmiSrv", version.Name);
            Assert.Equal(Guid.Parse("7f3c2a91-5d4e-4b6a-8c1f-2e9d0b3a6c58"), version.Identifier);
            Assert.Equal(1u, version.Version);
        }
    }
}
