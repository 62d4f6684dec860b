#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace RaceResult.Ubidium {

  /// <summary>Holder for reflection information generated from status.proto</summary>
  public static class StatusReflection {
    #region Descriptor
    /// <summary>
    /// Stays null until the static constructor assigns it, and nothing else writes it afterwards.
    /// </summary>
    private static pbr::FileDescriptor? descriptor;
    /// <summary>
    /// Shared by every caller. The instance is built once, so reading it repeatedly costs no
    /// further decoding.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // The null-forgiving operator is sound because the runtime completes the static constructor
      // before any static member access returns. If that constructor throws, every access raises
      // TypeInitializationException instead of yielding null.
      get => descriptor!;
    }
    /// <summary>
    /// Runs at most once per AppDomain, and the runtime serializes it across threads. Reading
    /// CommonReflection.Descriptor and DurationReflection.Descriptor inside it triggers their own
    /// static initialization first, so dependencies are ready before this file's descriptor is
    /// linked to them.
    /// </summary>
    static StatusReflection() {
      // The chunks are concatenated into one base64 string before decoding, so chunk boundaries
      // carry no meaning. Convert.FromBase64String throws FormatException if the text is
      // malformed, and that exception would surface as a type initialization failure.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxzdGF0dXMucHJvdG8SEnJhY2VyZXN1bHQudWJpZGl1bRoMY29tbW9uLnBy",
            "b3RvGh5nb29nbGUvcHJvdG9idWYvZHVyYXRpb24ucHJvdG8iohUKBlN0YXR1",
            "cxImCgR0aW1lGAEgASgLMhgucmFjZXJlc3VsdC51YmlkaXVtLlRpbWUSDwoC",
            "aWQYAiABKAlIAIgBARIRCgRuYW1lGAMgASgJSAGIAQESFAoHdmVyc2lvbhgE",
            "IAEoCUgCiAEBEhQKB2N1c3Rfbm8YBSABKA1IA4gBARIXCgpwYXNzaW5nX2lk",
            "GAYgASgESASIAQESPQoKcGFzc2luZ19ubxgHIAEoCzIkLnJhY2VyZXN1bHQu",
            "dWJpZGl1bS5TdGF0dXMuUGFzc2luZ05vSAWIAQESPwoPYWN0aXZlX2ludGVy",
            "bmFsGAggASgLMiEucmFjZXJlc3VsdC51YmlkaXVtLlN0YXR1cy5BY3RpdmVI",
            "BogBARI4CgdwYXNzaXZlGAkgASgLMiIucmFjZXJlc3VsdC51YmlkaXVtLlN0",
            "YXR1cy5QYXNzaXZlSAeIAQESMAoDZ3BzGAogASgLMh4ucmFjZXJlc3VsdC51",
            "YmlkaXVtLlN0YXR1cy5HUFNICIgBARJCCg1iYXR0ZXJ5X3Nsb3QxGAsgASgL",
            "MiYucmFjZXJlc3VsdC51YmlkaXVtLlN0YXR1cy5CYXR0ZXJ5U2xvdEgJiAEB",
            "EkIKDWJhdHRlcnlfc2xvdDIYDCABKAsyJi5yYWNlcmVzdWx0LnViaWRpdW0u",
            "U3RhdHVzLkJhdHRlcnlTbG90SAqIAQESGAoLdGVtcGVyYXR1cmUYDSABKAFI",
            "C4gBARI0CgVwb3dlchgOIAEoCzIgLnJhY2VyZXN1bHQudWJpZGl1bS5TdGF0",
            "dXMuUG93ZXJIDIgBARo/CglQYXNzaW5nTm8SEQoEZmlsZRgBIAEoDUgAiAEB",
            "Eg8KAm5vGAIgASgNSAGIAQFCBwoFX2ZpbGVCBQoDX25vGvEHCgZBY3RpdmUS",
            "NgoEc2VsZhgBIAEoCzIoLnJhY2VyZXN1bHQudWJpZGl1bS5TdGF0dXMuQWN0",
            "aXZlLkJlYWNvbhI9CgZvdGhlcnMYAiADKAsyLS5yYWNlcmVzdWx0LnViaWRp",
            "dW0uU3RhdHVzLkFjdGl2ZS5PdGhlcnNFbnRyeRqyBQoGQmVhY29uEhQKB2No",
            "YW5uZWwYAiABKA1IAIgBARIUCgdsb29wX2lkGAMgASgNSAGIAQESEgoFcG93",
            "ZXIYBCABKA1IAogBARIYCgtsb29wX3N0YXR1cxgFIAEoDUgDiAEBEjAKCWxh",
            "c3Rfc2VlbhgGIAEoCzIYLnJhY2VyZXN1bHQudWJpZGl1bS5UaW1lSASIAQES",
            "EQoEbW9kZRgHIAEoDUgFiAEBEhYKCXBvd2VyX2NvbhgIIAEoDUgGiAEBEhkK",
            "DHBvd2VyX3N0YXR1cxgJIAEoDUgHiAEBEhkKDGJlYWNvbl9pbmRleBgKIAEo",
            "DUgIiAEBEhkKDGNoX25vaXNlX2F2ZxgLIAEoDUgJiAEBEhYKCXRyYW5zX2xx",
            "aRgMIAEoDUgKiAEBEiAKE3RyYW5zX2VuZXJneV9kZXRlY3QYDSABKA1IC4gB",
            "ARIXCgpiZWFjb25fbHFpGA4gASgNSAyIAQESIQoUYmVhY29uX2VuZXJneV9k",
            "ZXRlY3QYDyABKA1IDYgBARIVCghtb2RlX2JveBgTIAEoDUgOiAEBEhgKC3Rl",
            "bXBlcmF0dXJlGBQgASgFSA+IAQFCCgoIX2NoYW5uZWxCCgoIX2xvb3BfaWRC",
            "CAoGX3Bvd2VyQg4KDF9sb29wX3N0YXR1c0IMCgpfbGFzdF9zZWVuQgcKBV9t",
            "b2RlQgwKCl9wb3dlcl9jb25CDwoNX3Bvd2VyX3N0YXR1c0IPCg1fYmVhY29u",
            "X2luZGV4Qg8KDV9jaF9ub2lzZV9hdmdCDAoKX3RyYW5zX2xxaUIWChRfdHJh",
            "bnNfZW5lcmd5X2RldGVjdEINCgtfYmVhY29uX2xxaUIXChVfYmVhY29uX2Vu",
            "ZXJneV9kZXRlY3RCCwoJX21vZGVfYm94Qg4KDF90ZW1wZXJhdHVyZUoECAEQ",
            "AhpaCg5PcHRpb25hbEJlYWNvbhI9CgZiZWFjb24YASABKAsyKC5yYWNlcmVz",
            "dWx0LnViaWRpdW0uU3RhdHVzLkFjdGl2ZS5CZWFjb25IAIgBAUIJCgdfYmVh",
            "Y29uGl8KC090aGVyc0VudHJ5EgsKA2tleRgBIAEoDRI/CgV2YWx1ZRgCIAEo",
            "CzIwLnJhY2VyZXN1bHQudWJpZGl1bS5TdGF0dXMuQWN0aXZlLk9wdGlvbmFs",
            "QmVhY29uOgI4ARqyAwoHUGFzc2l2ZRJCCghlbGVtZW50cxgCIAMoCzIwLnJh",
            "Y2VyZXN1bHQudWJpZGl1bS5TdGF0dXMuUGFzc2l2ZS5FbGVtZW50c0VudHJ5",
            "GpYBCgdFbGVtZW50EhUKCHBvc2l0aW9uGAIgASgNSACIAQESFgoJc3RyaW5n",
            "X25vGAMgASgNSAGIAQESNgoGc3RhdHVzGAQgASgOMiEucmFjZXJlc3VsdC51",
            "YmlkaXVtLkVsZW1lbnRTdGF0dXNIAogBAUILCglfcG9zaXRpb25CDAoKX3N0",
            "cmluZ19ub0IJCgdfc3RhdHVzGl8KD09wdGlvbmFsRWxlbWVudBJACgdlbGVt",
            "ZW50GAEgASgLMioucmFjZXJlc3VsdC51YmlkaXVtLlN0YXR1cy5QYXNzaXZl",
            "LkVsZW1lbnRIAIgBAUIKCghfZWxlbWVudBpjCg1FbGVtZW50c0VudHJ5EgsK",
            "A2tleRgBIAEoDRJBCgV2YWx1ZRgCIAEoCzIyLnJhY2VyZXN1bHQudWJpZGl1",
            "bS5TdGF0dXMuUGFzc2l2ZS5PcHRpb25hbEVsZW1lbnQ6AjgBSgQIARACGlEK",
            "A0dQUxIQCgZub19maXgYASABKAhIABIwCghsb2NhdGlvbhgCIAEoCzIcLnJh",
            "Y2VyZXN1bHQudWJpZGl1bS5Mb2NhdGlvbkgAQgYKBGRhdGEarAEKC0JhdHRl",
            "cnlEYXRhEhIKBWxldmVsGAEgASgNSACIAQESMQoJcmVtYWluaW5nGAIgASgL",
            "MhkuZ29vZ2xlLnByb3RvYnVmLkR1cmF0aW9uSAGIAQESNAoFc3RhdGUYAyAB",
            "KA4yIC5yYWNlcmVzdWx0LnViaWRpdW0uQmF0dGVyeVN0YXRlSAKIAQFCCAoG",
            "X2xldmVsQgwKCl9yZW1haW5pbmdCCAoGX3N0YXRlGmEKC0JhdHRlcnlTbG90",
            "Eg8KBWVtcHR5GAEgASgISAASOQoHYmF0dGVyeRgCIAEoCzImLnJhY2VyZXN1",
            "bHQudWJpZGl1bS5TdGF0dXMuQmF0dGVyeURhdGFIAEIGCgRkYXRhGkgKBVBv",
            "d2VyEjQKBnNvdXJjZRgBIAEoDjIfLnJhY2VyZXN1bHQudWJpZGl1bS5Qb3dl",
            "clNvdXJjZUgAiAEBQgkKB19zb3VyY2VCBQoDX2lkQgcKBV9uYW1lQgoKCF92",
            "ZXJzaW9uQgoKCF9jdXN0X25vQg0KC19wYXNzaW5nX2lkQg0KC19wYXNzaW5n",
            "X25vQhIKEF9hY3RpdmVfaW50ZXJuYWxCCgoIX3Bhc3NpdmVCBgoEX2dwc0IQ",
            "Cg5fYmF0dGVyeV9zbG90MUIQCg5fYmF0dGVyeV9zbG90MkIOCgxfdGVtcGVy",
            "YXR1cmVCCAoGX3Bvd2VyIkQKBVNob3V0EioKBnN0YXR1cxgBIAEoCzIaLnJh",
            "Y2VyZXN1bHQudWJpZGl1bS5TdGF0dXMSDwoHYWRkcmVzcxgCIAEoCSqAAQoM",
            "QmF0dGVyeVN0YXRlEh0KGUJBVFRFUllfU1RBVEVfVU5TUEVDSUZJRUQQABId",
            "ChlCQVRURVJZX1NUQVRFX0RJU0NIQVJHSU5HEAESGgoWQkFUVEVSWV9TVEFU",
            "RV9DSEFSR0lORxACEhYKEkJBVFRFUllfU1RBVEVfSURMRRADKpoBCgtQb3dl",
            "clNvdXJjZRIcChhQT1dFUl9TT1VSQ0VfVU5TUEVDSUZJRUQQABIVChFQT1dF",
            "Ul9TT1VSQ0VfTk9ORRABEhMKD1BPV0VSX1NPVVJDRV9BQxACEhMKD1BPV0VS",
            "X1NPVVJDRV9EQxADEhYKElBPV0VSX1NPVVJDRV9VU0JQRBAEEhQKEFBPV0VS",
            "X1NPVVJDRV9QT0UQBSqTAQoNRWxlbWVudFN0YXR1cxIaChZFTEVNRU5UX1NU",
            "QVRVU19VTktOT1dOEAASFQoRRUxFTUVOVF9TVEFUVVNfT0sQARIWChJFTEVN",
            "RU5UX1NUQVRVU19CQUQQAhIXChNFTEVNRU5UX1NUQVRVU19NVVRFEAMSHgoa",
            "RUxFTUVOVF9TVEFUVVNfVU5BVkFJTEFCTEUQBEIpWhJyYWNlcmVzdWx0L3Vi",
            "aWRpdW2qAhJSYWNlUmVzdWx0LlViaWRpdW1iBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::RaceResult.CommonReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.DurationReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::RaceResult.Ubidium.BatteryState), typeof(global::RaceResult.Ubidium.PowerSource), typeof(global::RaceResult.Ubidium.ElementStatus), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status), global::RaceResult.Ubidium.Status.Parser, new[]{ "Time", "Id", "Name", "Version", "CustNo", "PassingId", "PassingNo", "ActiveInternal", "Passive", "Gps", "BatterySlot1", "BatterySlot2", "Temperature", "Power" }, new[]{ "Id", "Name", "Version", "CustNo", "PassingId", "PassingNo", "ActiveInternal", "Passive", "Gps", "BatterySlot1", "BatterySlot2", "Temperature", "Power" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.PassingNo), global::RaceResult.Ubidium.Status.Types.PassingNo.Parser, new[]{ "File", "No" }, new[]{ "File", "No" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Active), global::RaceResult.Ubidium.Status.Types.Active.Parser, new[]{ "Self", "Others" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Active.Types.Beacon), global::RaceResult.Ubidium.Status.Types.Active.Types.Beacon.Parser, new[]{ "Channel", "LoopId", "Power", "LoopStatus", "LastSeen", "Mode", "PowerCon", "PowerStatus", "BeaconIndex", "ChNoiseAvg", "TransLqi", "TransEnergyDetect", "BeaconLqi", "BeaconEnergyDetect", "ModeBox", "Temperature" }, new[]{ "Channel", "LoopId", "Power", "LoopStatus", "LastSeen", "Mode", "PowerCon", "PowerStatus", "BeaconIndex", "ChNoiseAvg", "TransLqi", "TransEnergyDetect", "BeaconLqi", "BeaconEnergyDetect", "ModeBox", "Temperature" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Active.Types.OptionalBeacon), global::RaceResult.Ubidium.Status.Types.Active.Types.OptionalBeacon.Parser, new[]{ "Beacon" }, new[]{ "Beacon" }, null, null, null), null,
          }),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Passive), global::RaceResult.Ubidium.Status.Types.Passive.Parser, new[]{ "Elements" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Passive.Types.Element), global::RaceResult.Ubidium.Status.Types.Passive.Types.Element.Parser, new[]{ "Position", "StringNo", "Status" }, new[]{ "Position", "StringNo", "Status" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Passive.Types.OptionalElement), global::RaceResult.Ubidium.Status.Types.Passive.Types.OptionalElement.Parser, new[]{ "Element" }, new[]{ "Element" }, null, null, null), null,
          }),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.GPS), global::RaceResult.Ubidium.Status.Types.GPS.Parser, new[]{ "NoFix", "Location" }, new[]{ "Data" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.BatteryData), global::RaceResult.Ubidium.Status.Types.BatteryData.Parser, new[]{ "Level", "Remaining", "State" }, new[]{ "Level", "Remaining", "State" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.BatterySlot), global::RaceResult.Ubidium.Status.Types.BatterySlot.Parser, new[]{ "Empty", "Battery" }, new[]{ "Data" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Status.Types.Power), global::RaceResult.Ubidium.Status.Types.Power.Parser, new[]{ "Source" }, new[]{ "Source" }, null, null, null)
          }),
            new pbr::GeneratedClrTypeInfo(typeof(global::RaceResult.Ubidium.Shout), global::RaceResult.Ubidium.Shout.Parser, new[]{ "Status", "Address" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
