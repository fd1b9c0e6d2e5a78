/*
 * Holds one message of a Wi-Fi scan exchange: a message-type enum, a status enum, and at most one
 * of six nested command or response bodies kept in a single shared slot. A body is chosen through
 * its typed property, which also records which case is active. Comparing, hashing, sizing, writing
 * and merging all read that case to find the body. Serialising runs through CalculateSize and
 * InternalWriteTo, which must agree field for field; parsing runs through InternalMergeFrom, which
 * reads tags until the input ends. Fields left at their default values are skipped on the wire and
 * in the hash.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Espressif
{
    #region Messages
    /// <summary>
    /// Main container for scan related messages
    /// </summary>
    public sealed class WiFiScanPayload : pb::IMessage<WiFiScanPayload>, pb::IBufferMessage
    {
        /// <summary>
        /// Shared parser whose factory builds an empty instance for each parse, which is then
        /// filled from the input.
        /// </summary>
        private static readonly pb::MessageParser<WiFiScanPayload> _parser = new pb::MessageParser<WiFiScanPayload>(() => new WiFiScanPayload());
        /// <summary>
        /// Holds fields whose tags this type does not recognise, so they survive a round trip; it
        /// stays null until such a field is read or merged in.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<WiFiScanPayload> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
            // Finds this type by position in the file's reflection descriptor, so the index must
            // track the order in which message types are declared there.
            get { return global::Espressif.WifiScanReflection.Descriptor.MessageTypes[7]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public WiFiScanPayload() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public WiFiScanPayload(WiFiScanPayload other) : this() {
            msg_ = other.msg_;
            status_ = other.status_;
            // The active payload is cloned, not shared, so changes to the copy's payload leave the
            // source alone. Msg and Status are enums and copy by value.
            switch (other.PayloadCase) {
              case PayloadOneofCase.CmdScanStart:
                CmdScanStart = other.CmdScanStart.Clone();
                break;
              case PayloadOneofCase.RespScanStart:
                RespScanStart = other.RespScanStart.Clone();
                break;
              case PayloadOneofCase.CmdScanStatus:
                CmdScanStatus = other.CmdScanStatus.Clone();
                break;
              case PayloadOneofCase.RespScanStatus:
                RespScanStatus = other.RespScanStatus.Clone();
                break;
              case PayloadOneofCase.CmdScanResult:
                CmdScanResult = other.CmdScanResult.Clone();
                break;
              case PayloadOneofCase.RespScanResult:
                RespScanResult = other.RespScanResult.Clone();
                break;
            }

            // Unknown fields are cloned too, so the copy writes them back out independently of the
            // source.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public WiFiScanPayload Clone() {
            // Deep copy through the copy constructor; the active body is cloned rather than
            // shared.
            return new WiFiScanPayload(this);
        }

        /// <summary>Field number for the "msg" field.</summary>
        public const int MsgFieldNumber = 1;
        /// <summary>
        /// Starts at TypeCmdScanStart, which the code treats as unset: it is never written to the
        /// wire, never overwrites in MergeFrom and is left out of the hash.
        /// </summary>
        private WiFiScanMsgType msg_ = WiFiScanMsgType.TypeCmdScanStart;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public WiFiScanMsgType Msg {
            get { return msg_; }
            set {
                msg_ = value;
            }
        }

        /// <summary>Field number for the "status" field.</summary>
        public const int StatusFieldNumber = 2;
        /// <summary>
        /// Success is the default here, and like Msg it is skipped when writing, merging and
        /// hashing.
        /// </summary>
        private global::Espressif.Status status_ = global::Espressif.Status.Success;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Espressif.Status Status {
            get { return status_; }
            set {
                status_ = value;
            }
        }

        /// <summary>Field number for the "cmd_scan_start" field.</summary>
        public const int CmdScanStartFieldNumber = 10;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CmdScanStart CmdScanStart {
            // Returns null unless this body is the active one, so reading a body that is not
            // selected never hits an invalid cast.
            get { return payloadCase_ == PayloadOneofCase.CmdScanStart ? (CmdScanStart) payload_ : null; }
            set {
                // Assigning a body replaces whatever other body was held; assigning null clears
                // the selection to None rather than recording an empty body.
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdScanStart;
            }
        }

        /// <summary>Field number for the "resp_scan_start" field.</summary>
        public const int RespScanStartFieldNumber = 11;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RespScanStart RespScanStart {
            get { return payloadCase_ == PayloadOneofCase.RespScanStart ? (RespScanStart) payload_ : null; }
            set {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespScanStart;
            }
        }

        /// <summary>Field number for the "cmd_scan_status" field.</summary>
        public const int CmdScanStatusFieldNumber = 12;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CmdScanStatus CmdScanStatus {
            get { return payloadCase_ == PayloadOneofCase.CmdScanStatus ? (CmdScanStatus) payload_ : null; }
            set {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdScanStatus;
            }
        }

        /// <summary>Field number for the "resp_scan_status" field.</summary>
        public const int RespScanStatusFieldNumber = 13;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RespScanStatus RespScanStatus {
            get { return payloadCase_ == PayloadOneofCase.RespScanStatus ? (RespScanStatus) payload_ : null; }
            set {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespScanStatus;
            }
        }

        /// <summary>Field number for the "cmd_scan_result" field.</summary>
        public const int CmdScanResultFieldNumber = 14;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public CmdScanResult CmdScanResult {
            get { return payloadCase_ == PayloadOneofCase.CmdScanResult ? (CmdScanResult) payload_ : null; }
            set {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.CmdScanResult;
            }
        }

        /// <summary>Field number for the "resp_scan_result" field.</summary>
        public const int RespScanResultFieldNumber = 15;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RespScanResult RespScanResult {
            get { return payloadCase_ == PayloadOneofCase.RespScanResult ? (RespScanResult) payload_ : null; }
            set {
                payload_ = value;
                // Follows the same rule as the other bodies: a non-null value takes over the
                // shared slot, and null clears it.
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.RespScanResult;
            }
        }

        /// <summary>
        /// Single slot for whichever body is active; its real type is given by payloadCase_, and
        /// the two must always be changed together.
        /// </summary>
        private object payload_;
        /// <summary>Enum of possible cases for the "payload" oneof.</summary>
        public enum PayloadOneofCase {
            /// <summary>
            /// Each non-None value equals the field number of its body, e.g. RespScanResult = 15
            /// matches RespScanResultFieldNumber.
            /// </summary>
            None = 0,
            CmdScanStart = 10,
            RespScanStart = 11,
            CmdScanStatus = 12,
            RespScanStatus = 13,
            CmdScanResult = 14,
            RespScanResult = 15,
        }
        /// <summary>
        /// None goes with a null payload_: the setters and ClearPayload only ever set None together
        /// with null.
        /// </summary>
        private PayloadOneofCase payloadCase_ = PayloadOneofCase.None;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public PayloadOneofCase PayloadCase {
          get { return payloadCase_; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void ClearPayload() {
          // Resets both halves of the oneof, so afterwards every body getter returns null.
          payloadCase_ = PayloadOneofCase.None;
          payload_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          // An argument of another type becomes null through the cast and so compares unequal.
          return Equals(other as WiFiScanPayload);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(WiFiScanPayload other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Msg != other.Msg) return false;
          if (Status != other.Status) return false;
          // Each getter yields null for an inactive body, so these six checks only compare active
          // bodies. Two messages with no body pass them all through object.Equals(null, null).
          if (!object.Equals(CmdScanStart, other.CmdScanStart)) return false;
          if (!object.Equals(RespScanStart, other.RespScanStart)) return false;
          if (!object.Equals(CmdScanStatus, other.CmdScanStatus)) return false;
          if (!object.Equals(RespScanStatus, other.RespScanStatus)) return false;
          if (!object.Equals(CmdScanResult, other.CmdScanResult)) return false;
          if (!object.Equals(RespScanResult, other.RespScanResult)) return false;
          if (PayloadCase != other.PayloadCase) return false;
          // Unknown fields take part, so two messages that differ only in unrecognised wire data
          // are unequal.
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          // Starts at 1 and XORs in only non-default parts. Example: a fresh message with no body
          // and no unknown fields hashes to 1, since Msg and Status are skipped and (int)None is
          // 0.
          int hash = 1;
          if (Msg != WiFiScanMsgType.TypeCmdScanStart) hash ^= Msg.GetHashCode();
          if (Status != global::Espressif.Status.Success) hash ^= Status.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.CmdScanStart) hash ^= CmdScanStart.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.RespScanStart) hash ^= RespScanStart.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.CmdScanStatus) hash ^= CmdScanStatus.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.RespScanStatus) hash ^= RespScanStatus.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.CmdScanResult) hash ^= CmdScanResult.GetHashCode();
          if (payloadCase_ == PayloadOneofCase.RespScanResult) hash ^= RespScanResult.GetHashCode();
          // Folds in the case number, so an active body contributes both its own hash and its
          // field number, e.g. 13 for RespScanStatus.
          hash ^= (int) payloadCase_;
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          // Renders the message in JSON form through the library's diagnostic formatter.
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          // Hands off to the library, which calls back into InternalWriteTo below.
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Fields are written in field-number order and only when not at their defaults, so a
          // fresh message with no unknown fields serialises to zero bytes.
          if (Msg != WiFiScanMsgType.TypeCmdScanStart) {
            // Tag 8 is field 1 with varint wire type (1 << 3 | 0); tag 16 below is field 2 encoded
            // the same way.
            output.WriteRawTag(8);
            output.WriteEnum((int) Msg);
          }
          if (Status != global::Espressif.Status.Success) {
            output.WriteRawTag(16);
            output.WriteEnum((int) Status);
          }
          // Only the active body is written. Tag 82 is field 10 with length-delimited wire type
          // (10 << 3 | 2), and 90 through 122 follow for fields 11 to 15.
          if (payloadCase_ == PayloadOneofCase.CmdScanStart) {
            output.WriteRawTag(82);
            output.WriteMessage(CmdScanStart);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanStart) {
            output.WriteRawTag(90);
            output.WriteMessage(RespScanStart);
          }
          if (payloadCase_ == PayloadOneofCase.CmdScanStatus) {
            output.WriteRawTag(98);
            output.WriteMessage(CmdScanStatus);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanStatus) {
            output.WriteRawTag(106);
            output.WriteMessage(RespScanStatus);
          }
          if (payloadCase_ == PayloadOneofCase.CmdScanResult) {
            output.WriteRawTag(114);
            output.WriteMessage(CmdScanResult);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanResult) {
            output.WriteRawTag(122);
            output.WriteMessage(RespScanResult);
          }
          // Unrecognised fields read earlier are written back after the known ones.
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          // Must total exactly the bytes InternalWriteTo emits, field for field and under the same
          // default checks.
          int size = 0;
          if (Msg != WiFiScanMsgType.TypeCmdScanStart) {
            // The leading 1 is the tag byte: every tag here, from 8 to 122, is under 128 and so
            // fits in one varint byte.
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Msg);
          }
          if (Status != global::Espressif.Status.Success) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
          }
          if (payloadCase_ == PayloadOneofCase.CmdScanStart) {
            // ComputeMessageSize counts the length prefix as well as the body, matching what
            // WriteMessage emits.
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdScanStart);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanStart) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespScanStart);
          }
          if (payloadCase_ == PayloadOneofCase.CmdScanStatus) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdScanStatus);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanStatus) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespScanStatus);
          }
          if (payloadCase_ == PayloadOneofCase.CmdScanResult) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(CmdScanResult);
          }
          if (payloadCase_ == PayloadOneofCase.RespScanResult) {
            size += 1 + pb::CodedOutputStream.ComputeMessageSize(RespScanResult);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(WiFiScanPayload other) {
          // A null source is ignored rather than rejected.
          if (other == null) {
            return;
          }
          // A default-valued source field cannot overwrite a set one: merging a source whose Msg
          // is TypeCmdScanStart leaves this Msg as it was.
          if (other.Msg != WiFiScanMsgType.TypeCmdScanStart) {
            Msg = other.Msg;
          }
          if (other.Status != global::Espressif.Status.Success) {
            Status = other.Status;
          }
          // If the source holds the same body case as this one, the body is merged in place. If it
          // holds a different case, the getter below returns null, so a new empty body is created
          // and the setter replaces the old one.
          switch (other.PayloadCase) {
            case PayloadOneofCase.CmdScanStart:
              if (CmdScanStart == null) {
                CmdScanStart = new global::Espressif.CmdScanStart();
              }
              CmdScanStart.MergeFrom(other.CmdScanStart);
              break;
            case PayloadOneofCase.RespScanStart:
              if (RespScanStart == null) {
                RespScanStart = new global::Espressif.RespScanStart();
              }
              RespScanStart.MergeFrom(other.RespScanStart);
              break;
            case PayloadOneofCase.CmdScanStatus:
              if (CmdScanStatus == null) {
                CmdScanStatus = new global::Espressif.CmdScanStatus();
              }
              CmdScanStatus.MergeFrom(other.CmdScanStatus);
              break;
            case PayloadOneofCase.RespScanStatus:
              if (RespScanStatus == null) {
                RespScanStatus = new global::Espressif.RespScanStatus();
              }
              RespScanStatus.MergeFrom(other.RespScanStatus);
              break;
            case PayloadOneofCase.CmdScanResult:
              if (CmdScanResult == null) {
                CmdScanResult = new global::Espressif.CmdScanResult();
              }
              CmdScanResult.MergeFrom(other.CmdScanResult);
              break;
            case PayloadOneofCase.RespScanResult:
              if (RespScanResult == null) {
                RespScanResult = new global::Espressif.RespScanResult();
              }
              RespScanResult.MergeFrom(other.RespScanResult);
              break;
          }

          // Unknown fields from the source are added to this message's set, which may be null on
          // either side.
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Parsing goes through the library, which calls InternalMergeFrom below with a parse
          // context.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // ReadTag returns 0 at the end of the input, which ends the loop. Each tag is dispatched
          // by its full value, which includes the wire type.
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                // Any tag not listed, including a known field number sent with another wire type,
                // is stored as an unknown field instead of being dropped.
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                // The raw number is cast without a range check, so a value the enum does not name
                // is kept as is.
                Msg = (global::Espressif.WiFiScanMsgType) input.ReadEnum();
                break;
              }
              case 16: {
                Status = (global::Espressif.Status) input.ReadEnum();
                break;
              }
              case 82: {
                global::Espressif.CmdScanStart subBuilder = new global::Espressif.CmdScanStart();
                // When this body is already active, its contents are copied in first and the wire
                // data is read on top, so repeated occurrences of one body merge. A different
                // active body is simply replaced.
                if (payloadCase_ == PayloadOneofCase.CmdScanStart) {
                  subBuilder.MergeFrom(CmdScanStart);
                }
                input.ReadMessage(subBuilder);
                // Assigning through the setter switches payloadCase_ to this body and drops any
                // other.
                CmdScanStart = subBuilder;
                break;
              }
              case 90: {
                global::Espressif.RespScanStart subBuilder = new global::Espressif.RespScanStart();
                if (payloadCase_ == PayloadOneofCase.RespScanStart) {
                  subBuilder.MergeFrom(RespScanStart);
                }
                input.ReadMessage(subBuilder);
                RespScanStart = subBuilder;
                break;
              }
              case 98: {
                global::Espressif.CmdScanStatus subBuilder = new global::Espressif.CmdScanStatus();
                if (payloadCase_ == PayloadOneofCase.CmdScanStatus) {
                  subBuilder.MergeFrom(CmdScanStatus);
                }
                input.ReadMessage(subBuilder);
                CmdScanStatus = subBuilder;
                break;
              }
              case 106: {
                global::Espressif.RespScanStatus subBuilder = new global::Espressif.RespScanStatus();
                if (payloadCase_ == PayloadOneofCase.RespScanStatus) {
                  subBuilder.MergeFrom(RespScanStatus);
                }
                input.ReadMessage(subBuilder);
                RespScanStatus = subBuilder;
                break;
              }
              case 114: {
                global::Espressif.CmdScanResult subBuilder = new global::Espressif.CmdScanResult();
                if (payloadCase_ == PayloadOneofCase.CmdScanResult) {
                  subBuilder.MergeFrom(CmdScanResult);
                }
                input.ReadMessage(subBuilder);
                CmdScanResult = subBuilder;
                break;
              }
              // Tag 122 is field 15 (15 << 3 | 2). As with the other bodies, the fresh builder is
              // filled before the setter makes it the active case.
              case 122: {
                global::Espressif.RespScanResult subBuilder = new global::Espressif.RespScanResult();
                if (payloadCase_ == PayloadOneofCase.RespScanResult) {
                  subBuilder.MergeFrom(RespScanResult);
                }
                input.ReadMessage(subBuilder);
                RespScanResult = subBuilder;
                break;
              }
            }
          }
        }
    }
    #endregion

}
