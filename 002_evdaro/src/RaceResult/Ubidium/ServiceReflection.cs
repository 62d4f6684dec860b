/*
 * Builds and exposes a protobuf file descriptor for gRPC service definitions in the
 * RaceResult.Ubidium namespace. A static constructor decodes serialized descriptor bytes embedded
 * as base64 text. It then links them against the descriptors of four other reflection classes and
 * caches the result in a private static field, which the Descriptor property returns. The
 * GeneratedClrTypeInfo passes null for every type list, so no CLR message or enum types are
 * registered from this file.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using System;
using grpc = global::Grpc.Core;
using pbr = global::Google.Protobuf.Reflection;

namespace RaceResult.Ubidium {
  public static class ServiceReflection {

    #region Descriptor
    /// <summary>
    /// Returns the descriptor set by the static constructor, which the runtime runs before this
    /// first access; if construction throws, every access raises TypeInitializationException
    /// instead.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Written only once, by the static constructor, and never reassigned afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain, before any member of this class is first used.
    /// </summary>
    static ServiceReflection() {
      // The pieces are concatenated and base64-decoded into the descriptor bytes; malformed text
      // would throw FormatException here and fail type initialization.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg1zZXJ2aWNlLnByb3RvEhJyYWNlcmVzdWx0LnViaWRpdW0aFXNlcnZpY2Vf",
            "cGFzc2luZy5wcm90bxoVc2VydmljZV9wcmV3YXJuLnByb3RvGhRzZXJ2aWNl",
            "X3N0YXR1cy5wcm90bxoVc2VydmljZV9jb21tYW5kLnByb3RvMrgHCgxUaW1p",
            "bmdTeXN0ZW0SYgoRT3BlblBhc3NpbmdTdHJlYW0SIi5yYWNlcmVzdWx0LnVi",
            "aWRpdW0uUGFzc2luZ1JlcXVlc3QaIy5yYWNlcmVzdWx0LnViaWRpdW0uUGFz",
            "c2luZ1Jlc3BvbnNlIgAoATABEmAKEU9wZW5QcmV3YXJuU3RyZWFtEiIucmFj",
            "ZXJlc3VsdC51YmlkaXVtLlByZXdhcm5SZXF1ZXN0GiMucmFjZXJlc3VsdC51",
            "YmlkaXVtLlByZXdhcm5SZXNwb25zZSIAMAESXwoQT3BlblN0YXR1c1N0cmVh",
            "bRIhLnJhY2VyZXN1bHQudWJpZGl1bS5TdGF0dXNSZXF1ZXN0GiIucmFjZXJl",
            "c3VsdC51YmlkaXVtLlN0YXR1c1Jlc3BvbnNlIgAoATABEmIKEU9wZW5Db21t",
            "YW5kU3RyZWFtEiIucmFjZXJlc3VsdC51YmlkaXVtLkNvbW1hbmRSZXF1ZXN0",
            "GiMucmFjZXJlc3VsdC51YmlkaXVtLkNvbW1hbmRSZXNwb25zZSIAKAEwARJT",
            "CgdOZXdGaWxlEh4ucmFjZXJlc3VsdC51YmlkaXVtLkNtZE5ld0ZpbGUaJi5y",
            "YWNlcmVzdWx0LnViaWRpdW0uQ21kTmV3RmlsZVJlc3BvbnNlIgASUwoHU2V0",
            "VGltZRIeLnJhY2VyZXN1bHQudWJpZGl1bS5DbWRTZXRUaW1lGiYucmFjZXJl",
            "c3VsdC51YmlkaXVtLkNtZFNldFRpbWVSZXNwb25zZSIAElkKCUdldFNjcmVl",
            "bhIgLnJhY2VyZXN1bHQudWJpZGl1bS5DbWRHZXRTY3JlZW4aKC5yYWNlcmVz",
            "dWx0LnViaWRpdW0uQ21kR2V0U2NyZWVuUmVzcG9uc2UiABJWCghQcmVzc0tl",
            "eRIfLnJhY2VyZXN1bHQudWJpZGl1bS5DbWRQcmVzc0tleRonLnJhY2VyZXN1",
            "bHQudWJpZGl1bS5DbWRQcmVzc0tleVJlc3BvbnNlIgASXwoLU2V0U2V0dGlu",
            "Z3MSIi5yYWNlcmVzdWx0LnViaWRpdW0uQ21kU2V0U2V0dGluZ3MaKi5yYWNl",
            "cmVzdWx0LnViaWRpdW0uQ21kU2V0U2V0dGluZ3NSZXNwb25zZSIAEl8KC0dl",
            "dFNldHRpbmdzEiIucmFjZXJlc3VsdC51YmlkaXVtLkNtZEdldFNldHRpbmdz",
            "GioucmFjZXJlc3VsdC51YmlkaXVtLkNtZEdldFNldHRpbmdzUmVzcG9uc2Ui",
            "ADK3AgoMVGltaW5nU2VydmVyEmIKEU9wZW5QYXNzaW5nU3RyZWFtEiMucmFj",
            "ZXJlc3VsdC51YmlkaXVtLlBhc3NpbmdSZXNwb25zZRoiLnJhY2VyZXN1bHQu",
            "dWJpZGl1bS5QYXNzaW5nUmVxdWVzdCIAKAEwARJfChBPcGVuU3RhdHVzU3Ry",
            "ZWFtEiIucmFjZXJlc3VsdC51YmlkaXVtLlN0YXR1c1Jlc3BvbnNlGiEucmFj",
            "ZXJlc3VsdC51YmlkaXVtLlN0YXR1c1JlcXVlc3QiACgBMAESYgoRT3BlbkNv",
            "bW1hbmRTdHJlYW0SIy5yYWNlcmVzdWx0LnViaWRpdW0uQ29tbWFuZFJlc3Bv",
            "bnNlGiIucmFjZXJlc3VsdC51YmlkaXVtLkNvbW1hbmRSZXF1ZXN0IgAoATAB",
            "QilaEnJhY2VyZXN1bHQvdWJpZGl1baoCElJhY2VSZXN1bHQuVWJpZGl1bWIG",
            "cHJvdG8z"));
      // Reading each dependency's Descriptor forces that class's own static initializer to run
      // first, so FromGeneratedCode can resolve the imported files this descriptor refers to.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::RaceResult.Ubidium.ServicePassingReflection.Descriptor, global::RaceResult.Ubidium.ServicePrewarnReflection.Descriptor, global::RaceResult.Ubidium.ServiceStatusReflection.Descriptor, global::RaceResult.Ubidium.ServiceCommandReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion

  }
}

#endregion Designer generated code
