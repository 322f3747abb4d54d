#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;

namespace CloudDriveSrv.Protos {
  /// <summary>Holder for reflection information generated from Protos/CloudDrive.proto</summary>
  public static class CloudDriveReflection {

    #region Descriptor
    /// <summary>File descriptor for Protos/CloudDrive.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property first runs the static constructor if it has not run yet, so callers
      // get the descriptor built there rather than an unset field. The runtime runs a static
      // constructor at most once, and other threads that touch the class during that first run
      // wait for it to finish.
      get { return descriptor; }
    }
    /// <summary>
    /// Only the static constructor writes this field. It is not marked readonly, but no other code
    /// in this class assigns it, so after type initialization it keeps the same instance for the
    /// life of the process.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The steps must run in this order because the descriptor cannot be built until its bytes are
    /// decoded. If either step throws, for example on malformed base64 or bytes that do not
    /// describe a valid file, the runtime wraps the error in a TypeInitializationException. Every
    /// later use of this class then rethrows that same exception rather than retrying. A bad edit
    /// to the embedded text therefore breaks all access to Descriptor for the rest of the process,
    /// not just one call.
    /// </summary>
    static CloudDriveReflection() {
      // The quoted pieces are joined with no separator before decoding, so where the text is split
      // does not matter; only the joined string does. It must be valid base64, meaning its length
      // is a multiple of four and it uses only the base64 alphabet, otherwise
      // Convert.FromBase64String throws FormatException here. The resulting byte array is the
      // complete serialized descriptor that the next step parses. These bytes are what define the
      // file's messages and their fields, so changing a message shape means replacing this whole
      // block, not editing the type table below by itself.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChdQcm90b3MvQ2xvdWREcml2ZS5wcm90bxIKY2xvdWRkcml2ZRofZ29vZ2xl",
            "L3Byb3RvYnVmL3RpbWVzdGFtcC5wcm90bxobZ29vZ2xlL3Byb3RvYnVmL2Vt",
            "cHR5LnByb3RvIjUKD0dldFRva2VuUmVxdWVzdBIQCgh1c2VyTmFtZRgBIAEo",
            "CRIQCghwYXNzd29yZBgCIAEoCSJwCghKV1RUb2tlbhIPCgdzdWNjZXNzGAEg",
            "ASgIEhQKDGVycm9yTWVzc2FnZRgCIAEoCRINCgV0b2tlbhgDIAEoCRIuCgpl",
            "eHBpcmF0aW9uGAQgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcCIb",
            "CgtGaWxlUmVxdWVzdBIMCgRwYXRoGAEgASgJIiAKEE11bHRpRmlsZVJlcXVl",
            "c3QSDAoEcGF0aBgBIAMoCSI8ChNGaWxlT3BlcmF0aW9uUmVzdWx0Eg8KB3N1",
            "Y2Nlc3MYASABKAgSFAoMZXJyb3JNZXNzYWdlGAIgASgJIh4KDFN0cmluZ1Jl",
            "c3VsdBIOCgZyZXN1bHQYASABKAkiJgoUVW5tb3VudEFyY2hpdmVSZXN1bHQS",
            "DgoGcmVzdWx0GAEgASgJIjgKEkxpc3RTdWJGaWxlUmVxdWVzdBIMCgRwYXRo",
            "GAEgASgJEhQKDGZvcmNlUmVmcmVzaBgCIAEoCCJGCg1TZWFyY2hSZXF1ZXN0",
            "EgwKBHBhdGgYASABKAkSEQoJc2VhcmNoRm9yGAIgASgJEhQKDGZvcmNlUmVm",
            "cmVzaBgDIAEoCCI3ChVBZGRPZmZsaW5lRmlsZVJlcXVlc3QSDAoEdXJscxgB",
            "IAMoCRIQCgh0b0ZvbGRlchgCIAEoCSI9Cg1TdWJGaWxlc1JlcGx5EiwKCHN1",
            "YkZpbGVzGAEgAygLMhouY2xvdWRkcml2ZS5DbG91ZERyaXZlRmlsZSI5ChVG",
            "aW5kRmlsZUJ5UGF0aFJlcXVlc3QSEgoKcGFyZW50UGF0aBgBIAEoCRIMCgRw",
            "YXRoGAIgASgJIj0KE0NyZWF0ZUZvbGRlclJlcXVlc3QSEgoKcGFyZW50UGF0",
            "aBgBIAEoCRISCgpmb2xkZXJOYW1lGAIgASgJIngKEkNyZWF0ZUZvbGRlclJl",
            "c3VsdBIxCg1mb2xkZXJDcmVhdGVkGAEgASgLMhouY2xvdWRkcml2ZS5DbG91",
            "ZERyaXZlRmlsZRIvCgZyZXN1bHQYAiABKAsyHy5jbG91ZGRyaXZlLkZpbGVP",
            "cGVyYXRpb25SZXN1bHQiUQoRQ3JlYXRlRmlsZVJlcXVlc3QSKgoGcGFyZW50",
            "GAEgASgLMhouY2xvdWRkcml2ZS5DbG91ZERyaXZlRmlsZRIQCghmaWxlTmFt",
            "ZRgCIAEoCSJ0ChBDcmVhdGVGaWxlUmVzdWx0Ei8KC2ZpbGVDcmVhdGVkGAEg",
            "ASgLMhouY2xvdWRkcml2ZS5DbG91ZERyaXZlRmlsZRIvCgZyZXN1bHQYAiAB",
            "KAsyHy5jbG91ZGRyaXZlLkZpbGVPcGVyYXRpb25SZXN1bHQiOQoPTW92ZUZp",
            "bGVSZXF1ZXN0EhQKDHRoZUZpbGVQYXRocxgBIAMoCRIQCghkZXN0UGF0aBgC",
            "IAEoCSJQChJXcml0ZUZpbGVQYXJhbWV0ZXISDAoEcGF0aBgBIAEoCRISCgpj",
            "cmVhdGVGaWxlGAIgASgIEhgKEGNsb3NlQWZ0ZXJGaW5pc2gYAyABKAgieQoQ",
            "V3JpdGVGaWxlUmVxdWVzdBIMCgRwYXRoGAEgASgJEhAKCHN0YXJ0UG9zGAIg",
            "ASgDEg4KBmxlbmd0aBgDIAEoBRIOCgZidWZmZXIYBCABKAwSEgoKY3JlYXRl",
            "RmlsZRgFIAEoCBIRCgljbG9zZUZpbGUYBiABKAgiewoPV3JpdGVGaWxlUmVz",
            "dWx0EisKB3RoZUZpbGUYASABKAsyGi5jbG91ZGRyaXZlLkNsb3VkRHJpdmVG",
            "aWxlEhQKDGJ5dGVzV3JpdHRlbhgCIAEoAxIPCgdzdWNjZXNzGAMgASgIEhQK",
            "DGVycm9yTWVzc2FnZRgEIAEoCSI5ChFSZW5hbWVGaWxlUmVxdWVzdBITCgt0",
            "aGVGaWxlUGF0aBgBIAEoCRIPCgduZXdOYW1lGAIgASgJItoGCg5DbG91ZERy",
            "aXZlRmlsZRIKCgJpZBgBIAEoCRIMCgRuYW1lGAIgASgJEhQKDGZ1bGxQYXRo",
            "TmFtZRgDIAEoCRIMCgRzaXplGAQgASgDEjUKCGZpbGVUeXBlGAUgASgOMiMu",
            "Y2xvdWRkcml2ZS5DbG91ZERyaXZlRmlsZS5GaWxlVHlwZRIuCgpjcmVhdGVU",
            "aW1lGAYgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBItCgl3cml0",
            "ZVRpbWUYByABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEi4KCmFj",
            "Y2Vzc1RpbWUYCCABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEiYK",
            "CENsb3VkQVBJGAkgASgLMhQuY2xvdWRkcml2ZS5DbG91ZEFQSRIUCgx0aHVt",
            "Ym5haWxVcmwYCiABKAkSEgoKcHJldmlld1VybBgLIAEoCRIWCg5wcmV2aWV3",
            "RmlsZVVybBgMIAEoCRIXCg9kb3dubG9hZEZpbGVVcmwYDSABKAkSFAoMb3Jp",
            "Z2luYWxQYXRoGA4gASgJEhMKC3BsYXlMaXN0VXJsGA8gASgJEhIKCm1wdnBs",
            "YXlVcmwYECABKAkSEwoLaXNEaXJlY3RvcnkYHiABKAgSDgoGaXNSb290GB8g",
            "ASgIEhMKC2lzQ2xvdWRSb290GCAgASgIEhgKEGlzQ2xvdWREaXJlY3RvcnkY",
            "ISABKAgSEwoLaXNDbG91ZEZpbGUYIiABKAgSFgoOaXNTZWFyY2hSZXN1bHQY",
            "IyABKAgSEAoIY2FuTW91bnQYPCABKAgSEgoKY2FuVW5tb3VudBg9IAEoCBIj",
            "ChtjYW5EaXJlY3RBY2Nlc3NUaHVtYm5haWxVUkwYPiABKAgSEQoJY2FuU2Vh",
            "cmNoGD8gASgIEhsKE2hhc0RldGFpbFByb3BlcnRpZXMYQCABKAgSOgoQZGV0",
            "YWlsUHJvcGVydGllcxhBIAEoCzIgLmNsb3VkZHJpdmUuRmlsZURldGFpbFBy",
            "b3BlcnRpZXMSGgoSY2FuT2ZmbGluZURvd25sb2FkGEIgASgIIi4KCEZpbGVU",
            "eXBlEg0KCURpcmVjdG9yeRAAEggKBEZpbGUQARIJCgVPdGhlchACIkUKCVNw",
            "YWNlSW5mbxISCgp0b3RhbFNwYWNlGAEgASgDEhEKCXVzZWRTcGFjZRgCIAEo",
            "AxIRCglmcmVlU3BhY2UYAyABKAMiVAoIQ2xvdWRBUEkSDAoEbmFtZRgBIAEo",
            "CRIQCgh1c2VyTmFtZRgCIAEoCRIoCglzcGFjZUluZm8YAyABKAsyFS5jbG91",
            "ZGRyaXZlLlNwYWNlSW5mbyKUAQoURmlsZURldGFpbFByb3BlcnRpZXMSFgoO",
            "dG90YWxGaWxlQ291bnQYASABKAMSGAoQdG90YWxGb2xkZXJDb3VudBgCIAEo",
            "AxIRCgl0b3RhbFNpemUYAyABKAMSDwoHaXNGYXZlZBgEIAEoCBIQCghpc1No",
            "YXJlZBgFIAEoCBIUCgxvcmlnaW5hbFBhdGgYBiABKAkieQoMRmlsZU1ldGFE",
            "YXRhEjgKCG1ldGFkYXRhGAEgAygLMiYuY2xvdWRkcml2ZS5GaWxlTWV0YURh",
            "dGEuTWV0YWRhdGFFbnRyeRovCg1NZXRhZGF0YUVudHJ5EgsKA2tleRgBIAEo",
            "CRINCgV2YWx1ZRgCIAEoCToCOAEiOQoUQ2xvdWREcml2ZVN5c3RlbUluZm8S",
            "DwoHSXNMb2dpbhgBIAEoCBIQCghVc2VyTmFtZRgCIAEoCSI2ChBVc2VyTG9n",
            "aW5SZXF1ZXN0EhAKCHVzZXJOYW1lGAEgASgJEhAKCHBhc3N3b3JkGAIgASgJ",
            "IkEKFUNoYW5nZVBhc3N3b3JkUmVxdWVzdBITCgtvbGRQYXNzd29yZBgBIAEo",
            "CRITCgtuZXdQYXNzd29yZBgCIAEoCSIrChdWYWxpZGF0ZVBhc3N3b3JkUmVx",
            "dWVzdBIQCghwYXNzd29yZBgBIAEoCSIpChZWYWxpZGF0ZVBhc3N3b3JkUmVz",
            "dWx0Eg8KB2lzVmFsaWQYASABKAgiewoLUnVudGltZUluZm8SEwoLcHJvZHVj",
            "dE5hbWUYASABKAkSFgoOcHJvZHVjdFZlcnNpb24YAiABKAkSFwoPQ2xvdWRB",
            "UElWZXJzaW9uGAMgASgJEg4KBm9zSW5mbxgEIAEoCRIWCg5ydW50aW1lVmVy",
            "c2lvbhgFIAEoCSI9CgdSdW5JbmZvEhAKCGNwdVVzYWdlGAEgASgBEhAKCG1l",
            "bVVzYWdlGAIgASgDEg4KBnVwdGltZRgDIAEoATLBEAoRQ2xvdWREcml2ZUZp",
            "bGVTcnYSPwoIR2V0VG9rZW4SGy5jbG91ZGRyaXZlLkdldFRva2VuUmVxdWVz",
            "dBoULmNsb3VkZHJpdmUuSldUVG9rZW4iABJMCgtHZXRTdWJGaWxlcxIeLmNs",
            "b3VkZHJpdmUuTGlzdFN1YkZpbGVSZXF1ZXN0GhkuY2xvdWRkcml2ZS5TdWJG",
            "aWxlc1JlcGx5IgAwARJMChBHZXRTZWFyY2hSZXN1bHRzEhkuY2xvdWRkcml2",
            "ZS5TZWFyY2hSZXF1ZXN0GhkuY2xvdWRkcml2ZS5TdWJGaWxlc1JlcGx5IgAw",
            "ARJRCg5GaW5kRmlsZUJ5UGF0aBIhLmNsb3VkZHJpdmUuRmluZEZpbGVCeVBh",
            "dGhSZXF1ZXN0GhouY2xvdWRkcml2ZS5DbG91ZERyaXZlRmlsZSIAElEKDENy",
            "ZWF0ZUZvbGRlchIfLmNsb3VkZHJpdmUuQ3JlYXRlRm9sZGVyUmVxdWVzdBoe",
            "LmNsb3VkZHJpdmUuQ3JlYXRlRm9sZGVyUmVzdWx0IgASTgoKUmVuYW1lRmls",
            "ZRIdLmNsb3VkZHJpdmUuUmVuYW1lRmlsZVJlcXVlc3QaHy5jbG91ZGRyaXZl",
            "LkZpbGVPcGVyYXRpb25SZXN1bHQiABJKCghNb3ZlRmlsZRIbLmNsb3VkZHJp",
            "dmUuTW92ZUZpbGVSZXF1ZXN0Gh8uY2xvdWRkcml2ZS5GaWxlT3BlcmF0aW9u",
            "UmVzdWx0IgASSAoKRGVsZXRlRmlsZRIXLmNsb3VkZHJpdmUuRmlsZVJlcXVl",
            "c3QaHy5jbG91ZGRyaXZlLkZpbGVPcGVyYXRpb25SZXN1bHQiABJOCgtEZWxl",
            "dGVGaWxlcxIcLmNsb3VkZHJpdmUuTXVsdGlGaWxlUmVxdWVzdBofLmNsb3Vk",
            "ZHJpdmUuRmlsZU9wZXJhdGlvblJlc3VsdCIAElcKD0FkZE9mZmxpbmVGaWxl",
            "cxIhLmNsb3VkZHJpdmUuQWRkT2ZmbGluZUZpbGVSZXF1ZXN0Gh8uY2xvdWRk",
            "cml2ZS5GaWxlT3BlcmF0aW9uUmVzdWx0IgASTgoVTW91bnRBcmNoaXZlVG9D",
            "dXJyZW50EhcuY2xvdWRkcml2ZS5GaWxlUmVxdWVzdBoaLmNsb3VkZHJpdmUu",
            "Q2xvdWREcml2ZUZpbGUiABJNCg5Vbm1vdW50QXJjaGl2ZRIXLmNsb3VkZHJp",
            "dmUuRmlsZVJlcXVlc3QaIC5jbG91ZGRyaXZlLlVubW91bnRBcmNoaXZlUmVz",
            "dWx0IgASVgoXR2V0RmlsZURldGFpbFByb3BlcnRpZXMSFy5jbG91ZGRyaXZl",
            "LkZpbGVSZXF1ZXN0GiAuY2xvdWRkcml2ZS5GaWxlRGV0YWlsUHJvcGVydGll",
            "cyIAEkAKDEdldFNwYWNlSW5mbxIXLmNsb3VkZHJpdmUuRmlsZVJlcXVlc3Qa",
            "FS5jbG91ZGRyaXZlLlNwYWNlSW5mbyIAEkIKC0dldE1ldGFEYXRhEhcuY2xv",
            "dWRkcml2ZS5GaWxlUmVxdWVzdBoYLmNsb3VkZHJpdmUuRmlsZU1ldGFEYXRh",
            "IgASRgoPR2V0T3JpZ2luYWxQYXRoEhcuY2xvdWRkcml2ZS5GaWxlUmVxdWVz",
            "dBoYLmNsb3VkZHJpdmUuU3RyaW5nUmVzdWx0IgASSwoNR2V0U3lzdGVtSW5m",
            "bxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRogLmNsb3VkZHJpdmUuQ2xvdWRE",
            "cml2ZVN5c3RlbUluZm8iABJDCg5HZXRSdW50aW1lSW5mbxIWLmdvb2dsZS5w",
            "cm90b2J1Zi5FbXB0eRoXLmNsb3VkZHJpdmUuUnVudGltZUluZm8iABI/Cg5H",
            "ZXRSdW5uaW5nSW5mbxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoTLmNsb3Vk",
            "ZHJpdmUuUnVuSW5mbyIAEkgKBUxvZ2luEhwuY2xvdWRkcml2ZS5Vc2VyTG9n",
            "aW5SZXF1ZXN0Gh8uY2xvdWRkcml2ZS5GaWxlT3BlcmF0aW9uUmVzdWx0IgAS",
            "SwoIUmVnaXN0ZXISHC5jbG91ZGRyaXZlLlVzZXJMb2dpblJlcXVlc3QaHy5j",
            "bG91ZGRyaXZlLkZpbGVPcGVyYXRpb25SZXN1bHQiABJWCg5DaGFuZ2VQYXNz",
            "d29yZBIhLmNsb3VkZHJpdmUuQ2hhbmdlUGFzc3dvcmRSZXF1ZXN0Gh8uY2xv",
            "dWRkcml2ZS5GaWxlT3BlcmF0aW9uUmVzdWx0IgASXQoQVmFsaWRhdGVQYXNz",
            "d29yZBIjLmNsb3VkZHJpdmUuVmFsaWRhdGVQYXNzd29yZFJlcXVlc3QaIi5j",
            "bG91ZGRyaXZlLlZhbGlkYXRlUGFzc3dvcmRSZXN1bHQiABJLCgpDcmVhdGVG",
            "aWxlEh0uY2xvdWRkcml2ZS5DcmVhdGVGaWxlUmVxdWVzdBocLmNsb3VkZHJp",
            "dmUuQ3JlYXRlRmlsZVJlc3VsdCIAEkcKCUNsb3NlRmlsZRIXLmNsb3VkZHJp",
            "dmUuRmlsZVJlcXVlc3QaHy5jbG91ZGRyaXZlLkZpbGVPcGVyYXRpb25SZXN1",
            "bHQiABJSChFXcml0ZVRvRmlsZVN0cmVhbRIcLmNsb3VkZHJpdmUuV3JpdGVG",
            "aWxlUmVxdWVzdBobLmNsb3VkZHJpdmUuV3JpdGVGaWxlUmVzdWx0IgAoARJK",
            "CgtXcml0ZVRvRmlsZRIcLmNsb3VkZHJpdmUuV3JpdGVGaWxlUmVxdWVzdBob",
            "LmNsb3VkZHJpdmUuV3JpdGVGaWxlUmVzdWx0IgBCF6oCFENsb3VkRHJpdmVT",
            "cnYuUHJvdG9zYgZwcm90bzM="));
      // FromGeneratedCode parses the bytes and links them against the two listed dependencies.
      // Reading TimestampReflection.Descriptor and EmptyReflection.Descriptor here forces those
      // files to be built first. The outer type info stands for the file itself, so its CLR type
      // and parser are null. Its 33 nested entries are matched to the file's messages by position,
      // and each entry's property names are matched to that message's fields the same way. So
      // WriteFileRequest's six names must line up, in order, with its declared fields.
      // CloudDriveFile also binds its nested FileType enum, and FileMetaData's single null marks a
      // nested message with no CLR class.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.GetTokenRequest), global::CloudDriveSrv.Protos.GetTokenRequest.Parser, new[]{ "UserName", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.JWTToken), global::CloudDriveSrv.Protos.JWTToken.Parser, new[]{ "Success", "ErrorMessage", "Token", "Expiration" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.FileRequest), global::CloudDriveSrv.Protos.FileRequest.Parser, new[]{ "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.MultiFileRequest), global::CloudDriveSrv.Protos.MultiFileRequest.Parser, new[]{ "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.FileOperationResult), global::CloudDriveSrv.Protos.FileOperationResult.Parser, new[]{ "Success", "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.StringResult), global::CloudDriveSrv.Protos.StringResult.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.UnmountArchiveResult), global::CloudDriveSrv.Protos.UnmountArchiveResult.Parser, new[]{ "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.ListSubFileRequest), global::CloudDriveSrv.Protos.ListSubFileRequest.Parser, new[]{ "Path", "ForceRefresh" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.SearchRequest), global::CloudDriveSrv.Protos.SearchRequest.Parser, new[]{ "Path", "SearchFor", "ForceRefresh" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.AddOfflineFileRequest), global::CloudDriveSrv.Protos.AddOfflineFileRequest.Parser, new[]{ "Urls", "ToFolder" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.SubFilesReply), global::CloudDriveSrv.Protos.SubFilesReply.Parser, new[]{ "SubFiles" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.FindFileByPathRequest), global::CloudDriveSrv.Protos.FindFileByPathRequest.Parser, new[]{ "ParentPath", "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CreateFolderRequest), global::CloudDriveSrv.Protos.CreateFolderRequest.Parser, new[]{ "ParentPath", "FolderName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CreateFolderResult), global::CloudDriveSrv.Protos.CreateFolderResult.Parser, new[]{ "FolderCreated", "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CreateFileRequest), global::CloudDriveSrv.Protos.CreateFileRequest.Parser, new[]{ "Parent", "FileName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CreateFileResult), global::CloudDriveSrv.Protos.CreateFileResult.Parser, new[]{ "FileCreated", "Result" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.MoveFileRequest), global::CloudDriveSrv.Protos.MoveFileRequest.Parser, new[]{ "TheFilePaths", "DestPath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.WriteFileParameter), global::CloudDriveSrv.Protos.WriteFileParameter.Parser, new[]{ "Path", "CreateFile", "CloseAfterFinish" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.WriteFileRequest), global::CloudDriveSrv.Protos.WriteFileRequest.Parser, new[]{ "Path", "StartPos", "Length", "Buffer", "CreateFile", "CloseFile" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.WriteFileResult), global::CloudDriveSrv.Protos.WriteFileResult.Parser, new[]{ "TheFile", "BytesWritten", "Success", "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.RenameFileRequest), global::CloudDriveSrv.Protos.RenameFileRequest.Parser, new[]{ "TheFilePath", "NewName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CloudDriveFile), global::CloudDriveSrv.Protos.CloudDriveFile.Parser, new[]{ "Id", "Name", "FullPathName", "Size", "FileType", "CreateTime", "WriteTime", "AccessTime", "CloudAPI", "ThumbnailUrl", "PreviewUrl", "PreviewFileUrl", "DownloadFileUrl", "OriginalPath", "PlayListUrl", "MpvplayUrl", "IsDirectory", "IsRoot", "IsCloudRoot", "IsCloudDirectory", "IsCloudFile", "IsSearchResult", "CanMount", "CanUnmount", "CanDirectAccessThumbnailURL", "CanSearch", "HasDetailProperties", "DetailProperties", "CanOfflineDownload" }, null, new[]{ typeof(global::CloudDriveSrv.Protos.CloudDriveFile.Types.FileType) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.SpaceInfo), global::CloudDriveSrv.Protos.SpaceInfo.Parser, new[]{ "TotalSpace", "UsedSpace", "FreeSpace" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CloudAPI), global::CloudDriveSrv.Protos.CloudAPI.Parser, new[]{ "Name", "UserName", "SpaceInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.FileDetailProperties), global::CloudDriveSrv.Protos.FileDetailProperties.Parser, new[]{ "TotalFileCount", "TotalFolderCount", "TotalSize", "IsFaved", "IsShared", "OriginalPath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.FileMetaData), global::CloudDriveSrv.Protos.FileMetaData.Parser, new[]{ "Metadata" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.CloudDriveSystemInfo), global::CloudDriveSrv.Protos.CloudDriveSystemInfo.Parser, new[]{ "IsLogin", "UserName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.UserLoginRequest), global::CloudDriveSrv.Protos.UserLoginRequest.Parser, new[]{ "UserName", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.ChangePasswordRequest), global::CloudDriveSrv.Protos.ChangePasswordRequest.Parser, new[]{ "OldPassword", "NewPassword" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.ValidatePasswordRequest), global::CloudDriveSrv.Protos.ValidatePasswordRequest.Parser, new[]{ "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.ValidatePasswordResult), global::CloudDriveSrv.Protos.ValidatePasswordResult.Parser, new[]{ "IsValid" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.RuntimeInfo), global::CloudDriveSrv.Protos.RuntimeInfo.Parser, new[]{ "ProductName", "ProductVersion", "CloudAPIVersion", "OsInfo", "RuntimeVersion" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CloudDriveSrv.Protos.RunInfo), global::CloudDriveSrv.Protos.RunInfo.Parser, new[]{ "CpuUsage", "MemUsage", "Uptime" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion Designer generated code
