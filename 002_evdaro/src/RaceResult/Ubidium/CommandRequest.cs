using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace RaceResult.Ubidium
{
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class CommandRequest : IMessage<CommandRequest>, IMessage, IEquatable<CommandRequest>, IDeepCloneable<CommandRequest>, IBufferMessage {
        private static readonly MessageParser<CommandRequest> _parser = new MessageParser<CommandRequest>(new Func<CommandRequest>(ParserFactory.Instance.Create));
        private UnknownFieldSet _unknownFields;
        public const int IdFieldNumber = 1;
        public const int NewFileFieldNumber = 11;
        public const int SetTimeFieldNumber = 12;
        public const int GetScreenFieldNumber = 14;
        public const int PressKeyFieldNumber = 15;
        public const int GetSettingsFieldNumber = 16;
        public const int SetSettingsFieldNumber = 17;
        private object cmd_;
        private CmdOneofCase cmdCase_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageParser<CommandRequest> Parser => _parser;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor => ServiceCommandReflection.Descriptor.MessageTypes[0];

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor => Descriptor;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CommandRequest() {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CommandRequest(CommandRequest other) : this() {
            Id = other.Id;
            switch (other.CmdCase) {
                case CmdOneofCase.NewFile:
                    NewFile = other.NewFile.Clone();
                    break;
                case CmdOneofCase.SetTime:
                    SetTime = other.SetTime.Clone();
                    break;
                case CmdOneofCase.GetScreen:
                    GetScreen = other.GetScreen.Clone();
                    break;
                case CmdOneofCase.PressKey:
                    PressKey = other.PressKey.Clone();
                    break;
                case CmdOneofCase.GetSettings:
                    GetSettings = other.GetSettings.Clone();
                    break;
                case CmdOneofCase.SetSettings:
                    SetSettings = other.SetSettings.Clone();
                    break;
            }
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CommandRequest Clone() {
            return new CommandRequest(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public uint Id { get; set; }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdNewFile NewFile {
            get { return cmdCase_ == CmdOneofCase.NewFile ? (CmdNewFile)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.NewFile;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdSetTime SetTime {
            get { return cmdCase_ == CmdOneofCase.SetTime ? (CmdSetTime)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.SetTime;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdGetScreen GetScreen {
            get { return cmdCase_ == CmdOneofCase.GetScreen ? (CmdGetScreen)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.GetScreen;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdPressKey PressKey {
            get { return cmdCase_ == CmdOneofCase.PressKey ? (CmdPressKey)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.PressKey;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdGetSettings GetSettings {
            get { return cmdCase_ == CmdOneofCase.GetSettings ? (CmdGetSettings)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.GetSettings;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdSetSettings SetSettings {
            get { return cmdCase_ == CmdOneofCase.SetSettings ? (CmdSetSettings)cmd_ : null; }
            set {
                cmd_ = value;
                cmdCase_ = value == null ? CmdOneofCase.None : CmdOneofCase.SetSettings;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public CmdOneofCase CmdCase => cmdCase_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void ClearCmd() {
            cmdCase_ = CmdOneofCase.None;
            cmd_ = null;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            return Equals(other as CommandRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(CommandRequest other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Id != other.Id) return false;
            if (!object.Equals(NewFile, other.NewFile)) return false;
            if (!object.Equals(SetTime, other.SetTime)) return false;
            if (!object.Equals(GetScreen, other.GetScreen)) return false;
            if (!object.Equals(PressKey, other.PressKey)) return false;
            if (!object.Equals(GetSettings, other.GetSettings)) return false;
            if (!object.Equals(SetSettings, other.SetSettings)) return false;
            if (CmdCase != other.CmdCase) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int hash = 1;
            if (Id != 0u) hash ^= Id.GetHashCode();
            if (cmdCase_ == CmdOneofCase.NewFile) hash ^= NewFile.GetHashCode();
            if (cmdCase_ == CmdOneofCase.SetTime) hash ^= SetTime.GetHashCode();
            if (cmdCase_ == CmdOneofCase.GetScreen) hash ^= GetScreen.GetHashCode();
            if (cmdCase_ == CmdOneofCase.PressKey) hash ^= PressKey.GetHashCode();
            if (cmdCase_ == CmdOneofCase.GetSettings) hash ^= GetSettings.GetHashCode();
            if (cmdCase_ == CmdOneofCase.SetSettings) hash ^= SetSettings.GetHashCode();
            hash ^= (int)cmdCase_;
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString() {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (Id != 0u) {
                output.WriteRawTag(8);
                output.WriteUInt32(Id);
            }
            if (cmdCase_ == CmdOneofCase.NewFile) {
                output.WriteRawTag(90);
                output.WriteMessage(NewFile);
            }
            if (cmdCase_ == CmdOneofCase.SetTime) {
                output.WriteRawTag(98);
                output.WriteMessage(SetTime);
            }
            if (cmdCase_ == CmdOneofCase.GetScreen) {
                output.WriteRawTag(114);
                output.WriteMessage(GetScreen);
            }
            if (cmdCase_ == CmdOneofCase.PressKey) {
                output.WriteRawTag(122);
                output.WriteMessage(PressKey);
            }
            if (cmdCase_ == CmdOneofCase.GetSettings) {
                output.WriteRawTag(130, 1);
                output.WriteMessage(GetSettings);
            }
            if (cmdCase_ == CmdOneofCase.SetSettings) {
                output.WriteRawTag(138, 1);
                output.WriteMessage(SetSettings);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize() {
            int size = 0;
            if (Id != 0u) {
                size += 1 + CodedOutputStream.ComputeUInt32Size(Id);
            }
            if (cmdCase_ == CmdOneofCase.NewFile) {
                size += 1 + CodedOutputStream.ComputeMessageSize(NewFile);
            }
            if (cmdCase_ == CmdOneofCase.SetTime) {
                size += 1 + CodedOutputStream.ComputeMessageSize(SetTime);
            }
            if (cmdCase_ == CmdOneofCase.GetScreen) {
                size += 1 + CodedOutputStream.ComputeMessageSize(GetScreen);
            }
            if (cmdCase_ == CmdOneofCase.PressKey) {
                size += 1 + CodedOutputStream.ComputeMessageSize(PressKey);
            }
            if (cmdCase_ == CmdOneofCase.GetSettings) {
                size += 2 + CodedOutputStream.ComputeMessageSize(GetSettings);
            }
            if (cmdCase_ == CmdOneofCase.SetSettings) {
                size += 2 + CodedOutputStream.ComputeMessageSize(SetSettings);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(CommandRequest other) {
            if (other == null) {
                return;
            }
            if (other.Id != 0u) {
                Id = other.Id;
            }
            switch (other.CmdCase) {
                case CmdOneofCase.NewFile:
                    if (NewFile == null) {
                        NewFile = new CmdNewFile();
                    }
                    NewFile.MergeFrom(other.NewFile);
                    break;
                case CmdOneofCase.SetTime:
                    if (SetTime == null) {
                        SetTime = new CmdSetTime();
                    }
                    SetTime.MergeFrom(other.SetTime);
                    break;
                case CmdOneofCase.GetScreen:
                    if (GetScreen == null) {
                        GetScreen = new CmdGetScreen();
                    }
                    GetScreen.MergeFrom(other.GetScreen);
                    break;
                case CmdOneofCase.PressKey:
                    if (PressKey == null) {
                        PressKey = new CmdPressKey();
                    }
                    PressKey.MergeFrom(other.PressKey);
                    break;
                case CmdOneofCase.GetSettings:
                    if (GetSettings == null) {
                        GetSettings = new CmdGetSettings();
                    }
                    GetSettings.MergeFrom(other.GetSettings);
                    break;
                case CmdOneofCase.SetSettings:
                    if (SetSettings == null) {
                        SetSettings = new CmdSetSettings();
                    }
                    SetSettings.MergeFrom(other.SetSettings);
                    break;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0u) {
                switch (tag) {
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8: {
                        Id = input.ReadUInt32();
                        break;
                    }
                    case 90: {
                        CmdNewFile subBuilder = new CmdNewFile();
                        if (cmdCase_ == CmdOneofCase.NewFile) {
                            subBuilder.MergeFrom(NewFile);
                        }
                        input.ReadMessage(subBuilder);
                        NewFile = subBuilder;
                        break;
                    }
                    case 98: {
                        CmdSetTime subBuilder = new CmdSetTime();
                        if (cmdCase_ == CmdOneofCase.SetTime) {
                            subBuilder.MergeFrom(SetTime);
                        }
                        input.ReadMessage(subBuilder);
                        SetTime = subBuilder;
                        break;
                    }
                    case 114: {
                        CmdGetScreen subBuilder = new CmdGetScreen();
                        if (cmdCase_ == CmdOneofCase.GetScreen) {
                            subBuilder.MergeFrom(GetScreen);
                        }
                        input.ReadMessage(subBuilder);
                        GetScreen = subBuilder;
                        break;
                    }
                    case 122: {
                        CmdPressKey subBuilder = new CmdPressKey();
                        if (cmdCase_ == CmdOneofCase.PressKey) {
                            subBuilder.MergeFrom(PressKey);
                        }
                        input.ReadMessage(subBuilder);
                        PressKey = subBuilder;
                        break;
                    }
                    case 130: {
                        CmdGetSettings subBuilder = new CmdGetSettings();
                        if (cmdCase_ == CmdOneofCase.GetSettings) {
                            subBuilder.MergeFrom(GetSettings);
                        }
                        input.ReadMessage(subBuilder);
                        GetSettings = subBuilder;
                        break;
                    }
                    case 138: {
                        CmdSetSettings subBuilder = new CmdSetSettings();
                        if (cmdCase_ == CmdOneofCase.SetSettings) {
                            subBuilder.MergeFrom(SetSettings);
                        }
                        input.ReadMessage(subBuilder);
                        SetSettings = subBuilder;
                        break;
                    }
                }
            }
        }

        [Serializable]
        private sealed class ParserFactory {
            public static readonly ParserFactory Instance = new ParserFactory();

            internal CommandRequest Create() {
                return new CommandRequest();
            }
        }

        public enum CmdOneofCase {
            None = 0,
            NewFile = 11,
            SetTime = 12,
            GetScreen = 14,
            PressKey = 15,
            GetSettings = 16,
            SetSettings = 17,
        }
    }
}
