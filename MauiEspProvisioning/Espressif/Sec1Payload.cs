/*
 * Defines a protobuf message that holds a Sec1MsgType in field 1 and at most one of four session
 * sub-messages in fields 20 to 23, kept as a oneof, with copying, equality, hashing and binary
 * reading and writing. The oneof is stored as one object field plus a case enum, so setting any
 * payload property replaces the payload set before. Writing goes from WriteTo through
 * InternalWriteTo, and CalculateSize must agree with it byte for byte. Parsing goes from
 * MergeFrom(CodedInputStream) or the static Parser into InternalMergeFrom. A field at its default,
 * Session0Command for Msg or None for the payload, is left out of the output.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Espressif {
  #region Messages

  /// <summary>
  /// State lives in msg_, payload_ and payloadCase_; _unknownFields keeps fields read from input
  /// that no case below handles, so they are written back out rather than lost.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class Sec1Payload : pb::IMessage<Sec1Payload>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory makes an empty Sec1Payload for each parse, which
    /// InternalMergeFrom then fills.
    /// </summary>
    private static readonly pb::MessageParser<Sec1Payload> _parser = new pb::MessageParser<Sec1Payload>(() => new Sec1Payload());
    /// <summary>
    /// Stays null until an unknown tag is read or merged in; hashing, writing and sizing treat null
    /// as having no unknown fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Each value equals the field number of its oneof member, and None (0) means no payload;
    /// GetHashCode mixes this number into the hash.
    /// </summary>
    public enum PayloadOneofCase {
      None = 0,
      Sc0 = 20,
      Sr0 = 21,
      Sc1 = 22,
      Sr1 = 23,
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<Sec1Payload> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 selects the fifth message type of the Sec1Reflection file descriptor and must
      // match this message's position there.
      get { return global::Espressif.Sec1Reflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Sec1Payload() {
    }

    /// <summary>
    /// Makes a deep copy: the enum is copied by value, only the active payload member is cloned,
    /// and the unknown field set is cloned, so later changes to the copy do not reach other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Sec1Payload(Sec1Payload other) : this() {
      msg_ = other.msg_;
      switch (other.PayloadCase) {
        case PayloadOneofCase.Sc0:
          Sc0 = other.Sc0.Clone();
          break;
        case PayloadOneofCase.Sr0:
          Sr0 = other.Sr0.Clone();
          break;
        case PayloadOneofCase.Sc1:
          Sc1 = other.Sc1.Clone();
          break;
        case PayloadOneofCase.Sr1:
          Sr1 = other.Sr1.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Sec1Payload Clone() {
      return new Sec1Payload(this);
    }

    /// <summary>Field number for the "msg" field.</summary>
    public const int MsgFieldNumber = 1;
    /// <summary>
    /// Session0Command is the default and counts as unset, so it is not written, not merged over
    /// and not hashed.
    /// </summary>
    private global::Espressif.Sec1MsgType msg_ = global::Espressif.Sec1MsgType.Session0Command;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Espressif.Sec1MsgType Msg {
      get { return msg_; }
      set {
        msg_ = value;
      }
    }

    /// <summary>Field number for the "sc0" field.</summary>
    public const int Sc0FieldNumber = 20;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Espressif.SessionCmd0 Sc0 {
      // Returns null unless Sc0 is the active case, so reading a member that is not selected never
      // throws.
      get { return payloadCase_ == PayloadOneofCase.Sc0 ? (global::Espressif.SessionCmd0) payload_ : null; }
      set {
        payload_ = value;
        // Assigning null clears the whole oneof to None, even if a different member was active.
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Sc0;
      }
    }

    /// <summary>Field number for the "sr0" field.</summary>
    public const int Sr0FieldNumber = 21;
    /// <summary>
    /// Follows the Sc0 pattern: the getter checks the case, and the setter overwrites payload_, so
    /// setting Sr0 drops any Sc0, Sc1 or Sr1 held before.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Espressif.SessionResp0 Sr0 {
      get { return payloadCase_ == PayloadOneofCase.Sr0 ? (global::Espressif.SessionResp0) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Sr0;
      }
    }

    /// <summary>Field number for the "sc1" field.</summary>
    public const int Sc1FieldNumber = 22;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Espressif.SessionCmd1 Sc1 {
      get { return payloadCase_ == PayloadOneofCase.Sc1 ? (global::Espressif.SessionCmd1) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Sc1;
      }
    }

    /// <summary>Field number for the "sr1" field.</summary>
    public const int Sr1FieldNumber = 23;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Espressif.SessionResp1 Sr1 {
      get { return payloadCase_ == PayloadOneofCase.Sr1 ? (global::Espressif.SessionResp1) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Sr1;
      }
    }

    /// <summary>
    /// Holds the active oneof member as object; the typed getters cast it back based on
    /// payloadCase_, so the two fields are always changed together.
    /// </summary>
    private object payload_;
    private PayloadOneofCase payloadCase_ = PayloadOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PayloadOneofCase PayloadCase {
      get { return payloadCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPayload() {
      payloadCase_ = PayloadOneofCase.None;
      payload_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as Sec1Payload);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(Sec1Payload other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares each oneof member through its getter; inactive members read as null, so messages
      // with different active members differ at the first getter that is non-null on one side
      // only.
      if (Msg != other.Msg) return false;
      if (!object.Equals(Sc0, other.Sc0)) return false;
      if (!object.Equals(Sr0, other.Sr0)) return false;
      if (!object.Equals(Sc1, other.Sc1)) return false;
      if (!object.Equals(Sr1, other.Sr1)) return false;
      if (PayloadCase != other.PayloadCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each set field's hash and the case number, skipping the default
      // Msg as the writer does; with default Msg, no payload and no unknown fields the result is 1
      // ^ 0 = 1.
      int hash = 1;
      if (Msg != global::Espressif.Sec1MsgType.Session0Command) hash ^= Msg.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.Sc0) hash ^= Sc0.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.Sr0) hash ^= Sr0.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.Sc1) hash ^= Sc1.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.Sr1) hash ^= Sr1.GetHashCode();
      hash ^= (int) payloadCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Gives the JSON diagnostic form, which the DebuggerDisplay attribute on the class also
      // shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Msg != global::Espressif.Sec1MsgType.Session0Command) {
        // Tag 8 is field 1 with wire type 0 (varint): 1 << 3 | 0 = 8, which fits in one byte.
        output.WriteRawTag(8);
        output.WriteEnum((int) Msg);
      }
      if (payloadCase_ == PayloadOneofCase.Sc0) {
        // Field 20 with wire type 2 (length-delimited) has tag 20 << 3 | 2 = 162; as a varint this
        // takes two bytes, 162 & 0x7F = 34 with the continuation bit gives 162, then 162 >> 7 = 1.
        // Fields 21 to 23 give 170, 178 and 186 the same way, and only one of these branches can
        // run.
        output.WriteRawTag(162, 1);
        output.WriteMessage(Sc0);
      }
      if (payloadCase_ == PayloadOneofCase.Sr0) {
        output.WriteRawTag(170, 1);
        output.WriteMessage(Sr0);
      }
      if (payloadCase_ == PayloadOneofCase.Sc1) {
        output.WriteRawTag(178, 1);
        output.WriteMessage(Sc1);
      }
      if (payloadCase_ == PayloadOneofCase.Sr1) {
        output.WriteRawTag(186, 1);
        output.WriteMessage(Sr1);
      }
      if (_unknownFields != null) {
        // Unknown fields are written after all known ones.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Counts exactly the bytes InternalWriteTo emits: 1 tag byte for Msg and 2 tag bytes for the
      // payload field, plus what ComputeEnumSize or ComputeMessageSize returns, where a message's
      // size includes its length prefix. Example: a Msg with numeric value 1 and no payload gives
      // 1 + 1 = 2.
      int size = 0;
      if (Msg != global::Espressif.Sec1MsgType.Session0Command) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Msg);
      }
      if (payloadCase_ == PayloadOneofCase.Sc0) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Sc0);
      }
      if (payloadCase_ == PayloadOneofCase.Sr0) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Sr0);
      }
      if (payloadCase_ == PayloadOneofCase.Sc1) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Sc1);
      }
      if (payloadCase_ == PayloadOneofCase.Sr1) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Sr1);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Sec1Payload other) {
      // A null other is ignored and does not throw.
      if (other == null) {
        return;
      }
      // Other's Msg wins only when it is not the default, since the default cannot be told apart
      // from unset.
      if (other.Msg != global::Espressif.Sec1MsgType.Session0Command) {
        Msg = other.Msg;
      }
      // If this message already holds the same member, other's member is merged into it field by
      // field. If it holds a different member or none, the getter returns null, so a new empty
      // member replaces it and takes other's content.
      switch (other.PayloadCase) {
        case PayloadOneofCase.Sc0:
          if (Sc0 == null) {
            Sc0 = new global::Espressif.SessionCmd0();
          }
          Sc0.MergeFrom(other.Sc0);
          break;
        case PayloadOneofCase.Sr0:
          if (Sr0 == null) {
            Sr0 = new global::Espressif.SessionResp0();
          }
          Sr0.MergeFrom(other.Sr0);
          break;
        case PayloadOneofCase.Sc1:
          if (Sc1 == null) {
            Sc1 = new global::Espressif.SessionCmd1();
          }
          Sc1.MergeFrom(other.Sc1);
          break;
        case PayloadOneofCase.Sr1:
          if (Sr1 == null) {
            Sr1 = new global::Espressif.SessionResp1();
          }
          Sr1.MergeFrom(other.Sr1);
          break;
      }

      // Combines the unknown fields of both messages.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads to the end of the input through InternalMergeFrom; fields read overwrite or merge
      // into current values, and the message is not reset first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. Each tag is the full
      // varint value, so the two-byte payload tags are matched as 162, 170, 178 and 186.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed, including a known field number with another wire type, goes into
            // _unknownFields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The number is cast without a range check, so a value that Sec1MsgType does not
            // define is kept as its number.
            Msg = (global::Espressif.Sec1MsgType) input.ReadEnum();
            break;
          }
          case 162: {
            // Builds a fresh member and, if Sc0 is already active, copies its content in first, so
            // repeated occurrences of field 20 in the input are merged. Assigning Sc0 then
            // switches the case and drops any other member.
            global::Espressif.SessionCmd0 subBuilder = new global::Espressif.SessionCmd0();
            if (payloadCase_ == PayloadOneofCase.Sc0) {
              subBuilder.MergeFrom(Sc0);
            }
            input.ReadMessage(subBuilder);
            Sc0 = subBuilder;
            break;
          }
          case 170: {
            // Same steps for field 21; the cases 178 and 186 below do the same for fields 22 and
            // 23.
            global::Espressif.SessionResp0 subBuilder = new global::Espressif.SessionResp0();
            if (payloadCase_ == PayloadOneofCase.Sr0) {
              subBuilder.MergeFrom(Sr0);
            }
            input.ReadMessage(subBuilder);
            Sr0 = subBuilder;
            break;
          }
          case 178: {
            global::Espressif.SessionCmd1 subBuilder = new global::Espressif.SessionCmd1();
            if (payloadCase_ == PayloadOneofCase.Sc1) {
              subBuilder.MergeFrom(Sc1);
            }
            input.ReadMessage(subBuilder);
            Sc1 = subBuilder;
            break;
          }
          case 186: {
            global::Espressif.SessionResp1 subBuilder = new global::Espressif.SessionResp1();
            if (payloadCase_ == PayloadOneofCase.Sr1) {
              subBuilder.MergeFrom(Sr1);
            }
            input.ReadMessage(subBuilder);
            Sr1 = subBuilder;
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
