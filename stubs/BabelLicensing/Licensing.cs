// Stand-in for the Babel.Licensing licence validation library (not served), written from its caller
// (004_IDCamPro/src/XmlLicenseInfo.cs). Only the members it uses exist. The stand-in holds no key to
// check a licence's signature with, so Validate reports an invalid signature for every licence:
// no licence document ever comes out of it.

namespace Babel.Licensing;

public enum LicenseStatus
{
    InternalError, BadLicenseFormat, AssemblyNotSigned, AssemblyNotLicensed, ComponentNotLicensed, NoSignature, NoPublicKey,
    InvalidSignature, BadRestrictionFormat, MultipleLicenseValidationErrors, TimeRollback, LicenseExpired, InvalidRestriction,
    RestrictionExpired, Valid
}

/// <summary>A licence that did not pass validation, and why.</summary>
public class LicenseValidationException(LicenseStatus status, string message) : Exception(message)
{
    public LicenseStatus Status { get; } = status;
}

/// <summary>The keys a licence's signature is checked with.</summary>
public sealed class RsaSignatureProvider
{
    public static RsaSignatureProvider FromKeys(string keys) => new();
}

public sealed class ValidationSettings
{
    public bool IsEnabled { get; set; }
}

public sealed class Validation
{
    public ValidationSettings Settings { get; } = new();
}

/// <summary>Checks a licence's XML and signature and returns the licence.</summary>
public sealed class LicenseXmlValidator
{
    public RsaSignatureProvider? SignatureProvider { get; set; }

    public Validation Validation { get; } = new();

    /// <summary>Always throws: the stand-in cannot verify any signature.</summary>
    public LicenseDocument Validate(string licenseXml, object? type, object? instance) =>
        throw new LicenseValidationException(LicenseStatus.InvalidSignature, "The licence signature is not valid.");
}

public sealed class LicenseDocument
{
    public Product Product { get; } = new();
    public bool IsTrial { get; }
    public Licensee? Licensee { get; }
    public string? Id { get; }
    public DateTime? IssueDate { get; }
    public DateTime? ExpireDate { get; }
    public List<Feature> Features { get; } = [];
    public List<Field> Fields { get; } = [];
    public List<Restriction> Restrictions { get; } = [];
}

public sealed class Product
{
    public string? Name { get; }
}

public sealed class Licensee
{
    public string? Name { get; }
    public string? Company { get; }
}

public sealed class Feature
{
    public string Name { get; } = "";
    public string? Description { get; }
    public DateTime? ExpireDate { get; }
    public byte[]? Data { get; }
}

public sealed class Field
{
    public string Name { get; } = "";
    public string Value { get; } = "";
}

public class Restriction
{
    public string? Name { get; }
    public DateTime? Date { get; }
}

public sealed class RunRestriction : Restriction
{
    public int? MinimumCounter { get; }
    public int? RunCount { get; }
    public int CurrentRunCount { get; }
    public TimeSpan? RunTime { get; }
    public TimeSpan? CurrentRunTime { get; }
}

public sealed class CounterRestriction : Restriction
{
    public int Counter { get; }
}
