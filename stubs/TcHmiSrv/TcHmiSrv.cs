// Stand-in of the TcHmiSrv API types that the extension calls.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TcHmiSrv
{
    public enum ErrorValue { HMI_E_OK, HMI_E_EXTENSION, HMI_E_EXTENSION_LOAD, HMI_E_INVALID_PARAM, HMI_E_EMPTY }

    public enum Severity { Informational, Failure }

    public enum ValueType { STRING, ANY, JSON, NUMBER, BOOL }

    public class Value
    {
        private JsonNode _node;

        public Value()
        {
        }

        public Value(JsonNode node)
        {
            _node = node;
        }

        public bool IsSet => _node != null;

        public ValueType Type
        {
            get
            {
                switch (_node.GetValueKind())
                {
                    case JsonValueKind.Object: return ValueType.JSON;
                    case JsonValueKind.String: return ValueType.STRING;
                    case JsonValueKind.Number: return ValueType.NUMBER;
                    case JsonValueKind.True:
                    case JsonValueKind.False: return ValueType.BOOL;
                    default: return ValueType.ANY;
                }
            }
        }

        public Value this[string key] => _node[key] is JsonNode node ? new Value(node) : null;

        public int Size => ((JsonObject)_node).Count;

        public void insert(string key, Value value)
        {
            ((JsonObject)_node)[key] = value?._node;
        }

        public static implicit operator string(Value value) => value?._node?.GetValue<string>();

        public static implicit operator Value(string value) => new Value(JsonValue.Create(value));

        public static implicit operator Value(int value) => new Value(JsonValue.Create(value));

        public override string ToString() => _node?.ToJsonString();
    }

    public class Context
    {
        public Context()
        {
        }

        public Context(Context context)
        {
            Domain = context.Domain;
        }

        public string Domain { get; set; }
    }

    public class Command
    {
        public Command(string mapping)
        {
            Mapping = mapping;
        }

        public string Mapping { get; }
        public Value WriteValue { get; set; } = new Value();
        public Value ReadValue { get; set; }
        public Value Options { get; set; }
        public ErrorValue Result { get; set; }
        public uint ExtensionResult { get; set; }
        public string ResultString { get; set; }
    }

    public class CommandGroup : List<Command>
    {
        public uint Result { get; set; }
    }

    public class Message
    {
        public Message()
        {
        }

        public Message(Context context, Severity severity, string name)
        {
            Domain = context.Domain;
            Severity = severity;
            Name = name;
        }

        public string Name { get; set; }
        public string Domain { get; set; }
        public Severity Severity { get; set; }
        public Value Parameters { get; } = new Value(new JsonObject());
    }

    public class TcHmiSrvRequestListener
    {
        public class OnRequestEventArgs : EventArgs
        {
            public Context Context { get; set; }
            public CommandGroup Commands { get; set; }
        }

        public event Func<object, OnRequestEventArgs, ErrorValue> OnRequest;

        public ErrorValue Raise(Context context, CommandGroup commands)
        {
            return OnRequest(this, new OnRequestEventArgs { Context = context, Commands = commands });
        }
    }

    public class TcHmiSrvShutdownListener
    {
        public class OnShutdownEventArgs : EventArgs
        {
            public Context Context { get; set; }
        }

        public event Func<object, OnShutdownEventArgs, ErrorValue> OnShutdown;

        public ErrorValue Raise(Context context)
        {
            return OnShutdown(this, new OnShutdownEventArgs { Context = context });
        }
    }
}

namespace TcHmiSrv.Management
{
    public interface IExtension
    {
        ErrorValue Init(ITcHmiSrvExtHost host, Context context);
    }

    public interface ITcHmiSrvExtHost
    {
        void register_listener(Context context, TcHmiSrvRequestListener listener);
        void register_listener(Context context, TcHmiSrvShutdownListener listener);
        void unregister_listener(Context context, TcHmiSrvRequestListener listener);
        void unregister_listener(Context context, TcHmiSrvShutdownListener listener);
        ErrorValue exec(Context context, Command command);
        void send(Context context, Message message);
        Message localize(Context context, Message message);
    }
}
