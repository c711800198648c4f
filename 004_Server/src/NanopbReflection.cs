/*
 * Builds the Google.Protobuf file descriptor for nanopb.proto once, in the static constructor, and
 * exposes it read-only through Descriptor. The constructor base64-decodes an embedded serialized
 * descriptor and lists descriptor.proto's descriptor as its only dependency. It then binds the
 * descriptor's contents to the CLR enums FieldType, IntSize and TypenameMangling, and to the
 * NanoPBOptions message with its parser and property names.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>Holder for reflection information generated from nanopb.proto</summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public static partial class NanopbReflection {
  /// <summary>
  /// Assigned only in the static constructor, so any read through Descriptor sees the built value.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  #region Static constructor
  /// <summary>
  /// The runtime runs this once, before the first use of any static member, so descriptor is set
  /// before Descriptor can return it.
  /// </summary>
  static NanopbReflection() {
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CgxuYW5vcGIucHJvdG8aIGdvb2dsZS9wcm90b2J1Zi9kZXNjcmlwdG9yLnBy",
          "b3RvIosDCg1OYW5vUEJPcHRpb25zEhAKCG1heF9zaXplGAEgASgFEhIKCm1h",
          "eF9sZW5ndGgYDiABKAUSEQoJbWF4X2NvdW50GAIgASgFEhoKCGludF9zaXpl",
          "GAcgASgOMgguSW50U2l6ZRIYCgR0eXBlGAMgASgOMgouRmllbGRUeXBlEhIK",
          "CmxvbmdfbmFtZXMYBCABKAgSFQoNcGFja2VkX3N0cnVjdBgFIAEoCBITCgtw",
          "YWNrZWRfZW51bRgKIAEoCBIUCgxza2lwX21lc3NhZ2UYBiABKAgSEQoJbm9f",
          "dW5pb25zGAggASgIEg0KBW1zZ2lkGAkgASgNEhcKD2Fub255bW91c19vbmVv",
          "ZhgLIAEoCBIOCgZwcm90bzMYDCABKAgSFgoOZW51bV90b19zdHJpbmcYDSAB",
          "KAgSFAoMZml4ZWRfbGVuZ3RoGA8gASgIEhMKC2ZpeGVkX2NvdW50GBAgASgI",
          "EicKDG1hbmdsZV9uYW1lcxgRIAEoDjIRLlR5cGVuYW1lTWFuZ2xpbmcqaQoJ",
          "RmllbGRUeXBlEg4KCkZUX0RFRkFVTFQQABIPCgtGVF9DQUxMQkFDSxABEg4K",
          "CkZUX1BPSU5URVIQBBINCglGVF9TVEFUSUMQAhINCglGVF9JR05PUkUQAxIN",
          "CglGVF9JTkxJTkUQBSpECgdJbnRTaXplEg4KCklTX0RFRkFVTFQQABIICgRJ",
          "U184EAgSCQoFSVNfMTYQEBIJCgVJU18zMhAgEgkKBUlTXzY0EEAqQgoQVHlw",
          "ZW5hbWVNYW5nbGluZxIKCgZNX05PTkUQABITCg9NX1NUUklQX1BBQ0tBR0UQ",
          "ARINCglNX0ZMQVRURU4QAjpFCg5uYW5vcGJfZmlsZW9wdBIcLmdvb2dsZS5w",
          "cm90b2J1Zi5GaWxlT3B0aW9ucxjyByABKAsyDi5OYW5vUEJPcHRpb25zOkcK",
          "DW5hbm9wYl9tc2dvcHQSHy5nb29nbGUucHJvdG9idWYuTWVzc2FnZU9wdGlv",
          "bnMY8gcgASgLMg4uTmFub1BCT3B0aW9uczpFCg5uYW5vcGJfZW51bW9wdBIc",
          "Lmdvb2dsZS5wcm90b2J1Zi5FbnVtT3B0aW9ucxjyByABKAsyDi5OYW5vUEJP",
          "cHRpb25zOj4KBm5hbm9wYhIdLmdvb2dsZS5wcm90b2J1Zi5GaWVsZE9wdGlv",
          "bnMY8gcgASgLMg4uTmFub1BCT3B0aW9uc0IaChhmaS5rYXBzaS5rb3RpLmpw",
          "YS5uYW5vcGJiBnByb3RvMw=="));
    // The enum types and the property-name array are matched to the descriptor's enums and fields
    // by position, so their order must follow the serialized data. The three nulls mean
    // NanoPBOptions declares no oneofs, nested enums or nested messages.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { pbr::FileDescriptor.DescriptorProtoFileDescriptor, },
        new pbr::GeneratedClrTypeInfo(new[] {typeof(global::FieldType), typeof(global::IntSize), typeof(global::TypenameMangling), }, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::NanoPBOptions), global::NanoPBOptions.Parser, new[]{ "MaxSize", "MaxLength", "MaxCount", "IntSize", "Type", "LongNames", "PackedStruct", "PackedEnum", "SkipMessage", "NoUnions", "Msgid", "AnonymousOneof", "Proto3", "EnumToString", "FixedLength", "FixedCount", "MangleNames" }, null, null, null)
        }));
  }
  #endregion
}
#endregion


#endregion Designer generated code
