/*
 * Runs the extension under the stub Server and checks its answers. xUnit builds a new instance for
 * each test, so every test gets a fresh server and symbol table, and writes made earlier in one
 * test are visible to later requests in that same test only. The log collects the messages the
 * extension sends.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;

using TcHmiSrv;
using TcHmiSrv.Management;
using TcHmiSrv.Versioning;
using Xunit;

namespace ADSCommunicationExtension.Tests
{
    public class ExtensionTests
    {
        private StringWriter _log = new StringWriter();
        private Server _server;
        /// <summary>
        /// Keeps the Load result so LoadInitializes can check it after construction.
        /// </summary>
        private ErrorValue _loaded;

        public ExtensionTests()
        {
            _server = new Server(_log);
            _loaded = _server.Load(new ADSCommunicationExtension());
        }

        /// <summary>
        /// Sends one command as a group of one, checks the group's ErrorValue, and returns the
        /// command so callers can inspect ReadValue, ExtensionResult or ResultString; a null
        /// writeValue leaves WriteValue unset.
        /// </summary>
        private Command Request(string mapping, string writeValue, ErrorValue expected)
        {
            var command = new Command(mapping);
            if (writeValue != null)
                command.WriteValue = new Value(JsonNode.Parse(writeValue));

            Assert.Equal(expected, _server.Request(new CommandGroup { command }));
            return command;
        }

        [Fact]
        public void AssemblyCarriesApiVersion()
        {
            // Server.Load reads this attribute and dereferences it, so an assembly without it
            // fails at load.
            var version = typeof(ADSCommunicationExtension).Assembly.GetCustomAttribute<ApiVersionAttribute>();

            Assert.Equal("TcHmiSrv", version.Name);
            Assert.Equal(Guid.Parse("7f3c2a91-5d4e-4b6a-8c1f-2e9d0b3a6c58"), version.Identifier);
            Assert.Equal(1u, version.Version);
        }

        [Fact]
        public void LoadInitializes()
        {
            Assert.Equal(ErrorValue.HMI_E_OK, _loaded);
            // The expected text follows the stub's send format, "[Severity] text", after
            // localization.
            Assert.Contains("[Informational] ADSCommunicationExtension initialized.", _log.ToString());
        }

        [Fact]
        public void ReadAdsValueReadsTheCount()
        {
            // The stub's symbol table holds PLC1.MAIN.nCount = 0 on a fresh server.
            Assert.Equal("0", Request("ReadAdsValue", null, ErrorValue.HMI_E_OK).ReadValue.ToString());
        }

        [Fact]
        public void WriteAdsValueWritesTheCount()
        {
            Assert.Equal("123", Request("WriteAdsValue", null, ErrorValue.HMI_E_OK).ReadValue.ToString());
            Assert.Equal("123", Request("ReadAdsValue", null, ErrorValue.HMI_E_OK).ReadValue.ToString());
        }

        [Fact]
        public void AdsEditValueReadsByPathAndWritesPathAndValue()
        {
            Assert.Equal("21.5", Request("AdsEditValue", "{\"path\":\"PLC1.MAIN.fTemp\",\"value\":21.5}", ErrorValue.HMI_E_OK).ReadValue.ToString());
            // The bare string path reads back 21.5 only because the first request wrote it; the
            // stub adds any written mapping to its table.
            Assert.Equal("21.5", Request("AdsEditValue", "\"PLC1.MAIN.fTemp\"", ErrorValue.HMI_E_OK).ReadValue.ToString());
        }

        [Fact]
        public void AdsEditValueAnswersErrors()
        {
            Request("AdsEditValue", null, ErrorValue.HMI_E_EMPTY);
            Request("AdsEditValue", "\"\"", ErrorValue.HMI_E_EMPTY);
            Request("AdsEditValue", "{}", ErrorValue.HMI_E_EMPTY);
            Request("AdsEditValue", "5", ErrorValue.HMI_E_INVALID_PARAM);
            // The stub's exec leaves ReadValue null and sets Result when the symbol is missing.
            Assert.Null(Request("AdsEditValue", "\"PLC1.MAIN.nothing\"", ErrorValue.HMI_E_INVALID_PARAM).ReadValue);
        }

        [Fact]
        public void UnknownMappingAnswersExtensionError()
        {
            Request("Unknown", null, ErrorValue.HMI_E_EXTENSION);
        }

        [Fact]
        public void FailingCommandGetsLocalizedError()
        {
            // The group still answers HMI_E_OK; the failure shows only on the command itself.
            var command = Request("AdsEditValue", "{\"path\":7}", ErrorValue.HMI_E_OK);

            Assert.Equal(ExtensionErrorValue.HMI_EXT_FAIL, command.ExtensionResult);
            Assert.StartsWith("Command 'AdsEditValue' failed: ", command.ResultString);
        }

        [Fact]
        public void ShutdownUnregisters()
        {
            Assert.Equal(ErrorValue.HMI_E_OK, _server.Shutdown());
            Assert.Contains("[Informational] ADSCommunicationExtension shut down.", _log.ToString());
            // With the request listener unregistered, the stub returns HMI_E_EXTENSION without
            // touching the command.
            Assert.Null(Request("ReadAdsValue", null, ErrorValue.HMI_E_EXTENSION).ReadValue);
        }
    }
}
