// Stand-in for the TwinCAT HMI Server hosting one extension. Its ADS domain stands in for the PLC:
// a symbol table in memory.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

using TcHmiSrv.Versioning;

namespace TcHmiSrv.Management
{
    public class Server : ITcHmiSrvExtHost
    {
        private TextWriter _log;
        private string _domain;
        private Dictionary<string, string> _language;
        private Dictionary<string, Value> _symbols = new Dictionary<string, Value> { { "PLC1.MAIN.nCount", 0 } };
        private TcHmiSrvRequestListener _requestListener;
        private TcHmiSrvShutdownListener _shutdownListener;

        public Server(TextWriter log)
        {
            _log = log;
        }

        public ErrorValue Load(IExtension extension)
        {
            var assembly = extension.GetType().Assembly;
            var version = assembly.GetCustomAttribute<ApiVersionAttribute>();
            _domain = assembly.GetName().Name;
            _log.WriteLine($"Loading {_domain} (API {version.Name} {version.Identifier}, version {version.Version})");

            var file = Path.Combine(Path.GetDirectoryName(assembly.Location), _domain + ".Language.json");
            _language = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));

            return extension.Init(this, new Context { Domain = _domain });
        }

        public ErrorValue Request(CommandGroup commands)
        {
            if (_requestListener == null)
                return ErrorValue.HMI_E_EXTENSION;

            return _requestListener.Raise(new Context { Domain = _domain }, commands);
        }

        public ErrorValue Shutdown()
        {
            if (_shutdownListener == null)
                return ErrorValue.HMI_E_EXTENSION;

            return _shutdownListener.Raise(new Context { Domain = _domain });
        }

        public void register_listener(Context context, TcHmiSrvRequestListener listener)
        {
            _requestListener = listener;
        }

        public void register_listener(Context context, TcHmiSrvShutdownListener listener)
        {
            _shutdownListener = listener;
        }

        public void unregister_listener(Context context, TcHmiSrvRequestListener listener)
        {
            _requestListener = null;
        }

        public void unregister_listener(Context context, TcHmiSrvShutdownListener listener)
        {
            _shutdownListener = null;
        }

        public ErrorValue exec(Context context, Command command)
        {
            if (context.Domain != "ADS")
                return ErrorValue.HMI_E_INVALID_PARAM;

            if (command.WriteValue.IsSet)
                _symbols[command.Mapping] = command.WriteValue;

            if (_symbols.TryGetValue(command.Mapping, out var value))
                command.ReadValue = value;
            else
                command.Result = ErrorValue.HMI_E_INVALID_PARAM;

            return ErrorValue.HMI_E_OK;
        }

        public void send(Context context, Message message)
        {
            _log.WriteLine($"[{message.Severity}] {localize(context, message).Name}");
        }

        public Message localize(Context context, Message message)
        {
            var text = message.Name;

            if (message.Domain == _domain && _language.TryGetValue(message.Name, out var format))
            {
                var parameters = new object[message.Parameters.Size];
                for (var i = 0; i < parameters.Length; i++)
                    parameters[i] = (string)message.Parameters[i.ToString()];

                text = string.Format(format, parameters);
            }

            return new Message { Name = text };
        }
    }
}
