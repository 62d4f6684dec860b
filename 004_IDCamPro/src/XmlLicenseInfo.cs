/*
 * Reads a license from an XML file or string and reports its status and contents. A shared
 * signature provider and validator check the XML. The license's product name is then compared with
 * the caller's, and any validation failure is mapped to a LicensingStates value. Both factory
 * methods set Filename and ProductName before calling Load, because Load relies on ProductName.
 * The validated document is kept in `license`, which stays null when validation throws, so the
 * getters check it before use. They then expose dates, features, fields and restrictions as typed
 * values or readable strings.
 */
using Babel.Licensing;
using evdaro.Licensing.Localization;
using evdaro.Licensing.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Provides a readable interface that displays license information for a LCCL license.
/// </summary>
internal class XmlLicenseInfo
{
    /// <summary>
    /// Created once, on the first construction of any instance, and then used by every instance
    /// through the validator below.
    /// </summary>
    static RsaSignatureProvider signature;
    /// <summary>
    /// Also created lazily by the first constructor call and shared by all instances. Its
    /// SignatureProvider is the shared `signature`, so `signature` must be initialized first.
    /// </summary>
    static LicenseXmlValidator licenseManager;
    /// <summary>
    /// Null until Validate succeeds in Load. If validation throws, it keeps its previous value,
    /// which for a new instance is null.
    /// </summary>
    private LicenseDocument license;
    private string filename;
    private string productName;

    /// <summary>
    /// Gets the filename
    /// </summary>        
    public string Filename
    {
        get { return filename; }
        private set { filename = value; }
    }

    /// <summary>
    /// Gets the key, as supplied in the factory method.
    /// </summary>        
    public string ProductName
    {
        get { return productName; }
        private set { productName = value; }
    }

    /// <summary>
    /// Gets the state of the license.
    /// </summary>        
    private evdaro.Licensing.Xml.LicensingStates state;

    /// <summary>
    /// Set by the factory methods and by Load. Its internal setter keeps code outside the assembly
    /// from changing the result.
    /// </summary>
    public evdaro.Licensing.Xml.LicensingStates State
    {
        get { return state; }
        internal set { state = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlLicenseInfo"/> class.
    /// </summary>
    private XmlLicenseInfo()
    {
        // The null checks mean that only the first instance pays for building the key provider and
        // validator.
        if (signature == null)
        {
            signature = RsaSignatureProvider.FromKeys(StringDecoder.GetString(196238));
        }

        if (licenseManager == null)
        {
            licenseManager = new LicenseXmlValidator();
            licenseManager.SignatureProvider = signature;
            // Turns on the validator's extra validation settings before it is first used by Load.
            licenseManager.Validation.Settings.IsEnabled = true;                
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlLicenseInfo"/> class, and loads the license detailed in the specified file.
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="productName"></param>
    public static XmlLicenseInfo LoadFile(string filename, string productName)
    {
        // The constructor runs first, so the shared validator exists before Load calls it.
        XmlLicenseInfo info = new XmlLicenseInfo();
        info.Filename = filename;
        info.ProductName = productName;
        // A null, empty or nonexistent path returns early with NoLicenseFilePresent, and `license`
        // stays null.
        if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
        {
            info.State = LicensingStates.NoLicenseFilePresent;
            return info;
        }
        // Load handles its own exceptions, so this catch only sees failures from File.ReadAllText
        // or the ArgumentOutOfRangeException thrown by Load's status switch. Both become
        // LicenseParsingError.
        try
        {
            string licenseXml = File.ReadAllText(filename);
            info.Load(licenseXml);
        }
        catch (Exception)
        {
            info.State = LicensingStates.LicenseParsingError;
            return info;
        }
        return info;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlLicenseInfo"/> class, and loads the license detailed in the string 'licenseXml'.
    /// </summary>
    /// <param name="licenseXml"></param>
    /// <param name="productName"></param>
    internal static XmlLicenseInfo FromXmlString(string licenseXml, string productName)
    {
        // Unlike LoadFile, this method has no outer try, so an unrecognised validation status from
        // Load reaches the caller as ArgumentOutOfRangeException.
        XmlLicenseInfo info = new XmlLicenseInfo();
        // Filename stays null for in-memory XML, so FilenameOnly also returns null.
        info.Filename = null;
        info.ProductName = productName;
        // ProductName has to be assigned before this call, since Load compares the license's
        // product against it.
        info.Load(licenseXml);
        return info;
    }

    /// <summary>
    /// Loads license data.
    /// </summary>
    /// <param name="licenseXml"></param>
    private void Load(string licenseXml)
    {
        try
        {                
            // Throws LicenseValidationException when validation fails, and in that case `license`
            // is not assigned.
            license = licenseManager.Validate(licenseXml, null, null);

            // string.Equals is an ordinal, case-sensitive comparison, so a license for "App" does
            // not match a ProductName of "app".
            if (license.Product.Name == null || !license.Product.Name.Equals(ProductName))
                State = LicensingStates.LicenseForWrongProduct;
            else
                State = LicensingStates.ValidLicensePresent;

            // A trial license replaces the result of the product check with Trial, even when the
            // product name did not match.
            if (license.IsTrial)
                State = LicensingStates.Trial;

        }
        catch (FileNotFoundException)
        {
            State = LicensingStates.NoLicenseFilePresent;
        }
        catch (LicenseValidationException b)
        {
            // A missing file can be reported wrapped inside the validation exception, and it gets
            // the same state as an absent path.
            if (b.InnerException is FileNotFoundException)
                State = LicensingStates.NoLicenseFilePresent;
            else                
            {
                // Maps each validation status onto the coarser LicensingStates values used by
                // callers.
                switch (b.Status)
                {
                    // Format, signing, key and signature problems, along with internal errors, all
                    // become LicenseParsingError.
                    case LicenseStatus.InternalError:
                    case LicenseStatus.BadLicenseFormat:
                    case LicenseStatus.AssemblyNotSigned:
                    case LicenseStatus.AssemblyNotLicensed:
                    case LicenseStatus.ComponentNotLicensed:
                    case LicenseStatus.NoSignature:
                    case LicenseStatus.NoPublicKey:
                    case LicenseStatus.InvalidSignature:
                    case LicenseStatus.BadRestrictionFormat:
                    case LicenseStatus.MultipleLicenseValidationErrors:
                        State = LicensingStates.LicenseParsingError;
                        break;
                    case LicenseStatus.TimeRollback:
                        State = LicensingStates.TimeRollback;
                        break;
                    case LicenseStatus.LicenseExpired:
                        State = LicensingStates.LicenseExpired;
                        break;
                    // An invalid restriction is reported the same way as an expired one.
                    case LicenseStatus.InvalidRestriction:
                    case LicenseStatus.RestrictionExpired:
                        State = LicensingStates.RestrictionExpired;
                        break;
                    case LicenseStatus.Valid:
                        State = LicensingStates.ValidLicensePresent;
                        break;
                    // This should not happen, but it ensures the code does not break between Babel versions
                    default:
                        // This throw happens inside a catch clause, so the general catch below
                        // does not handle it and it leaves Load.
                        throw new ArgumentOutOfRangeException();
                }

                // StateText is set only on this failure path and in the general catch. After a
                // successful load it keeps its previous value, which is null for a new instance.
                StateText = XmlLicensing.GetStateText(b);
            }
        }

        // The file is not a license, or another unexpected exception has occurred
        catch (Exception ex)
        {
            // Any other exception, including XML that is not a license, is reported as a parsing
            // error with descriptive text.
            State = LicensingStates.LicenseParsingError;
            StateText = XmlLicensing.GetStateText(ex);
        }
    }

    /// <summary>
    /// Gets the name of the Licensee.
    /// </summary>
    public string Licensee
    {
        get
        {
            // Returns null when there is no license or no licensee. Otherwise it returns the
            // licensee's Name, or Company when Name is null.
            return license?.Licensee == null ? null : license.Licensee.Name == null ? license.Licensee.Company : license.Licensee.Name;
        }
    }

    /// <summary>
    /// Gets the license filename.
    /// </summary>
    public string FilenameOnly
    {
        // Path.GetFileName returns null for a null Filename, which is what happens for licenses
        // loaded with FromXmlString.
        get { return Path.GetFileName(Filename); }
    }

    /// <summary>
    /// Gets the id of the license.
    /// </summary>
    public string LicenseId
    {
        get
        {
            // Returns an empty string rather than null when no license is loaded or the license
            // has no Id.
            return license?.Id ?? "";
        }
    }

    /// <summary>
    /// Indicates that the license is expires.
    /// </summary>
    public bool Expires
    {
        get
        {
            // Derived from ExpirationDate, so it is false whenever no license is loaded.
            return ExpirationDate != null;
        }
    }

    /// <summary>
    /// Gets the issue date of the license.
    /// </summary>
    public DateTimeOffset? IssueDate
    {
        get
        {                    
            // Null when there is no license or no issue date; otherwise the date converted to
            // local time.
            return license?.IssueDate == null ? null : (DateTimeOffset?)license.IssueDate.Value.ToLocalTime();                
        }
    }

    /// <summary>
    /// Gets the expiration date of the license, or null if the license does not expire.
    /// </summary>
    public DateTimeOffset? ExpirationDate
    {
        get
        {                
                // Null when there is no license or it has no expiry; otherwise the expiry
                // converted to local time.
                return license?.ExpireDate == null ? null : (DateTimeOffset?)license.ExpireDate.Value.ToLocalTime();                
        }
    }

    /// <summary>
    /// Gets the timespan until expiration, or null if the license does not expire.
    /// </summary>
    public TimeSpan? ExpiresIn
    {
        get
        {
            // The Expires check guarantees that ExpirationDate has a value for the `.Value` access
            // below.
            if (!Expires)
                return null;

            // The result is negative once the expiry has passed.
            return ExpirationDate.Value.ToLocalTime() - DateTime.Now;
        }
    }

    /// <summary>
    /// Returns a human readable string describing when the license expires.
    /// </summary>
    public string ExpiresInString
    {
        get
        {
            var expiresIn = ExpiresIn;
            if (expiresIn != null)
            {
                // Picks the largest whole unit reached. 36 hours gives TotalDays 1.5 and the day
                // branch; 5 hours gives TotalDays of about 0.21 and the hour branch. Less than an
                // hour, including a negative (already passed) span, falls to the last text.
                if(expiresIn.Value.TotalDays >= 1)
                    return expiresIn.Value.TotalDays.ToString(StringDecoder.GetString(188610)) + StringDecoder.GetString(188481);
                else if (expiresIn.Value.TotalHours >= 1)
                    return expiresIn.Value.TotalHours.ToString(StringDecoder.GetString(188610)) + StringDecoder.GetString(188479);
                else
                    return StringDecoder.GetString(188468);
            }
            // Returned when the license has no expiry or no license is loaded.
            return StringDecoder.GetString(188455);
        }
    }

    /// <summary>
    /// Indicates whether there's an online activation expiry date
    /// </summary>
    public bool OnlineActivationExpires
    {
        get
        {
            return OnlineActivationExpirationDate != null;
        }
    }

    /// <summary>
    /// Gets the expiration date of the online activation, or null if it does not expire.
    /// </summary>
    public DateTimeOffset? OnlineActivationExpirationDate
    {
        get
        {
            // Looks up the activation expiry stored as a license field. DateTimeOffset.Parse
            // throws FormatException if that field's value is not a parseable date.
            var node = GetField(StringDecoder.GetString(189213));
            if (node != null)
                return DateTimeOffset.Parse(node.Value).ToLocalTime();

            return null;
        }
    }

    /// <summary>
    /// Gets the timespan until the online activation expires, or null if it does not expire.
    /// </summary>
    public TimeSpan? OnlineActivationTimeLeft
    {
        get
        {
            if (!OnlineActivationExpires)
                return null;

            // Reads OnlineActivationExpirationDate a second time, so the field is parsed again.
            // The result is negative after the activation expiry.
            return OnlineActivationExpirationDate.Value.ToLocalTime() - DateTime.Now;
        }
    }

    /// <summary>
    /// Uses the same thresholds as ExpiresInString: whole days from one day up, hours from one hour
    /// up, and fixed text below one hour or after expiry.
    /// </summary>
    public string OnlineActivationTimeLeftString
    {
        get
        {
            var expiresIn = OnlineActivationTimeLeft;
            if (expiresIn != null)
            {
                if (expiresIn.Value.TotalDays >= 1)
                    return StringDecoder.GetString(189072) + expiresIn.Value.TotalDays.ToString(StringDecoder.GetString(189068)) + StringDecoder.GetString(188947);
                else if (expiresIn.Value.TotalHours >= 1)
                    return StringDecoder.GetString(189072) + expiresIn.Value.TotalHours.ToString(StringDecoder.GetString(189068)) + StringDecoder.GetString(176828);
                else
                    return StringDecoder.GetString(177634);
            }
            // Returned when there is no activation expiry field.
            return StringDecoder.GetString(177590);
        }
    }

    /// <summary>
    /// Returns a human readable string describing when the online activation expires.
    /// </summary>
    public string OnlineActivationExpiresSummaryString
    {
        get
        {
            // Puts the remaining-time text together with the formatted expiry date. Returns an
            // empty string when there is no activation expiry.
            if (OnlineActivationExpires)
                return StringDecoder.GetString(177844) + OnlineActivationTimeLeftString + StringDecoder.GetString(177811)
                    + (OnlineActivationExpirationDate?.ToString(StringDecoder.GetString(178630)) ?? "") + StringDecoder.GetString(178624);
            else
                return "";
        }
    }

    /// <summary>
    /// Indicates whether the license contains features.
    /// </summary>
    public bool HasFeatures
    {
        get
        {
            // False when there is no license or the Features collection is null or empty.
            return license?.Features == null ? false : license.Features.Any();                
        }
    }

    /// <summary>
    /// Indicates whether the license contains fields.
    /// </summary>        
    public bool HasFields
    {
        get
        {
            return license?.Fields == null ? false : license.Fields.Any();
        }
    }


    /// <summary>
    /// Indicates whether the license contains restrictions.
    /// </summary>        
    public bool HasRestrictions
    {
        get
        {
            return license?.Restrictions == null ? false : license.Restrictions.Any();
        }
    }

    /// <summary>
    /// Returns a string representation of the license.
    /// </summary>
    /// <returns></returns>
    public string GetSummary()
    {
        // Only LicenseValidationException is caught here. Other exceptions, such as a bad
        // activation date or a null collection, reach the caller.
        try
        {
            List<string> lines = new List<string>();

            // No license present
            if (license == null)
            {
                // With no license, the summary is a single line showing the current State name.
                lines.Add(StringFormatting.SafeFormat(Strings.LocalizedText21, new object[] { State.ToString() }));
            }
            else
            {
                if (IssueDate != null)
                    lines.Add(StringFormatting.SafeFormat(Strings.LocalizedText13, new object[] { IssueDate.Value.ToString(StringDecoder.GetString(180189)) }));

                // Licensee is not set for all license types (e.g., concurrent licenses)
                if (license.Licensee != null)
                    lines.Add(StringFormatting.SafeFormat(Strings.LocalizedText14, new object[] { license.Licensee.Name, license.Licensee.Company }));

                // Expire is null when not set                                
                if (ExpirationDate != null)
                    lines.Add(StringFormatting.SafeFormat(Strings.LocalizedText16, new object[] { ExpirationDate.Value.ToString(StringDecoder.GetString(180189)) }));
                else
                    lines.Add(Strings.LocalizedText03);

                // Restrictions are not always returned                
                if (HasRestrictions == true)
                {
                    // Each restriction gets a heading line followed by detail lines that depend on
                    // its concrete type. RunRestriction is checked first, then CounterRestriction,
                    // and anything else gets a single line with its Date.
                    lines.Add(Strings.LocalizedText12);
                    foreach (var node in license.Restrictions)
                    {
                        // Each detail below is added only when its limit is set, so a run
                        // restriction with only RunCount produces the heading plus one line.
                        var runRestriction = node as RunRestriction;
                        if (runRestriction != null)
                        {
                            lines.Add(StringDecoder.GetString(179938));
                            if (runRestriction.Date != null)
                                lines.Add(StringDecoder.GetString(173134) + runRestriction.Date.Value.ToString(StringDecoder.GetString(180189)));

                            if (runRestriction.MinimumCounter != null)
                                lines.Add(StringDecoder.GetString(174523) + runRestriction.MinimumCounter + StringDecoder.GetString(228387));

                            if (runRestriction.RunCount != null)
                                lines.Add(StringDecoder.GetString(174523) + runRestriction.CurrentRunCount + StringDecoder.GetString(224394) + runRestriction.RunCount);

                            if (runRestriction.RunTime != null)
                                lines.Add(StringDecoder.GetString(174523) + TimeSpanFormatting.ToReadableStringOrDefault(runRestriction.CurrentRunTime) + StringDecoder.GetString(225276) + TimeSpanFormatting.ToReadableStringOrDefault(runRestriction.RunTime));

                            // Skips the counter and generic handling for this node.
                            continue;
                        }

                        // Both the date line and the counter line below are added only when
                        // counter.Date is non-null.
                        var counter = node as CounterRestriction;
                        if (counter != null)
                        {
                            lines.Add(StringDecoder.GetString(225229));
                            if (counter.Date != null)
                                lines.Add(StringDecoder.GetString(173134) + counter.Date.Value.ToString(StringDecoder.GetString(180189)));

                            if (counter.Date != null)
                                lines.Add(StringDecoder.GetString(225210) + counter.Counter);

                            continue;
                        }

                        // The generic line for any other restriction type shows only its Date.
                        lines.Add(StringDecoder.GetString(225202) + node.Date);
                    }
                }
                else                    
                    lines.Add(Strings.LocalizedText11);
                                    

                // Values are not always present
                if (HasFeatures == true)
                {
                    lines.Add(Strings.LocalizedText07);
                    foreach (var node in license.Features)
                        lines.Add(StringDecoder.GetString(225175) + node.Name + (node.ExpireDate == null ? "" : StringDecoder.GetString(225169) + node.ExpireDate.Value.ToString(StringDecoder.GetString(180189)) + StringDecoder.GetString(225162)));
                }
                else                    
                    lines.Add(Strings.LocalizedText09);
                                    

                // Values are not always present
                if (HasFields == true)
                {
                    lines.Add(Strings.LocalizedText08);
                    foreach (var node in license.Fields)
                        lines.Add(StringDecoder.GetString(225175) + node.Name + StringDecoder.GetString(225156) + node.Value);
                }
                else                    
                    lines.Add(Strings.LocalizedText10);                    
            }
           

            // Lines are joined with a separator taken from StringDecoder into one string.
            return string.Join(StringDecoder.GetString(225153), lines);

        }
        // No license file
        catch (LicenseValidationException ex)
        {
            // An inner FileNotFoundException gives the localized "no file" text. Other validation
            // failures are formatted with the message and status.
            if (ex.InnerException is FileNotFoundException)
                return Strings.LocalizedText20;
            else
                return StringFormatting.SafeFormat(Strings.LocalizedText05, new object[] { ex.Message, ex.Status.ToString() });
        }            
    }

    /// <summary>
    /// Returns a FeatureInfo object representing the named feature.
    /// </summary>
    /// <param name="featureName"></param>
    /// <returns></returns>
    public FeatureInfo GetFeature(string featureName)
    {
        // Returns null both when no license is loaded and when the feature is not found, so
        // callers cannot tell these two cases apart.
        if (license == null)
            return null;

        // Matching ignores case under the current culture and takes the first feature that
        // matches.
        var node = license.Features.FirstOrDefault(x => x.Name.Equals(featureName, StringComparison.CurrentCultureIgnoreCase));
        if (node == null)
            return null;

        var td = new FeatureInfo();
        // Name is the argument as passed, not the stored name, so a lookup with "pro" returns
        // "pro" even if the license stores "Pro".
        td.Name = featureName;
        // Feature data is decoded as UTF-8 text. Missing or zero-length data gives null rather
        // than an empty string.
        td.Data = node.Data == null || node.Data.Length == 0 ? null : Encoding.UTF8.GetString(node.Data);
        td.Description = node.Description;
        td.ExpirationDate = node.ExpireDate;
        // A feature without an expiry date is never reported as expired.
        td.IsExpired = node.ExpireDate != null ? DateTime.Now > node.ExpireDate.Value : false;
        return td;
    }

    /// <summary>
    /// Returns the value of a field in the license.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    public FieldValue GetField(string fieldName)
    {
        // Case-insensitive first match. Returns null when no license is loaded or no field
        // matches, and, as in GetFeature, Name is the requested name.
        var node = license?.Fields.FirstOrDefault(x => x.Name.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase));
        if (node == null)
            return null;

        return new FieldValue() { Name = fieldName, Value = node.Value };
    }

    /// <summary>
    /// Returns a list of fields present
    /// </summary>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    public List<FieldValue> GetFieldsNamed(string fieldName)
    {
        if (license == null)
            return new List<FieldValue>();

        // Collects every case-insensitive match in license order, for fields that appear more than
        // once. Each result carries the requested name.
        var fieldValues = license.Fields.Where(x => x.Name.Equals(fieldName, StringComparison.CurrentCultureIgnoreCase)).Select(x => new FieldValue() { Name = fieldName, Value = x.Value }).ToList();            
        return fieldValues;
    }

    /// <summary>
    /// Lists feature names, adding formatted expiry text where a feature has an expiry date, joined
    /// with a separator from StringDecoder.
    /// </summary>
    public string FeaturesString
    {
        get
        {
            if (HasFeatures == true)
            {
                List<string> parameterList = new List<string>();
                foreach (var node in license.Features)
                    parameterList.Add(node.Name + (node.ExpireDate == null ? "" : StringDecoder.GetString(217815) + node.ExpireDate.Value.ToString(StringDecoder.GetString(217734)) + StringDecoder.GetString(218933)));

                return string.Join(StringDecoder.GetString(218910), parameterList);
            }

            return StringDecoder.GetString(218907);
        }
    }

    /// <summary>
    /// Formats each field as "Name -&gt; Value", joined with " / ".
    /// </summary>
    public string FieldsString
    {
        get
        {   
            // We exclude the MachineId
            var fieldList = license?.Fields.Where(x => { return x.Name != @"MachineId"; });  
            // fieldList is null only when no license is loaded.
            if (fieldList != null)
            {
                // A license whose only field is MachineId produces "-", the same as having no
                // license. Fields MachineId and Seats=5 produce "Seats -> 5".
                if (fieldList.Any())
                {
                    List<string> parameterList = new List<string>();
                    foreach (var node in fieldList)
                        parameterList.Add(node.Name + @" -> " + node.Value);

                    return string.Join(@" / ", parameterList);
                }                        
            }
            
            return @"-";
        }
    }

    /// <summary>
    /// Counter restrictions show their name plus counter value, and other restrictions show only
    /// their name. Entries are joined with a separator from StringDecoder.
    /// </summary>
    public string RestrictionsString
    {
        get
        {
            if (HasRestrictions == true)
            {
                List<string> parameterList = new List<string>();
                foreach (var node in license.Restrictions)
                {
                    var counterNode = node as CounterRestriction;
                    if (counterNode != null)
                        parameterList.Add(counterNode.Name + StringDecoder.GetString(218878) + counterNode.Counter);
                    else
                        parameterList.Add(node.Name + StringDecoder.GetString(218878));
                }

                return string.Join(StringDecoder.GetString(218838), parameterList);
            }

            return StringDecoder.GetString(218798);
        }
    }

    /// <summary>
    /// True only for ValidLicensePresent, so a Trial license, or one for the wrong product, is not
    /// valid here.
    /// </summary>
    public bool IsValid
    {
        get { return State == evdaro.Licensing.Xml.LicensingStates.ValidLicensePresent; }
    }

    private string stateText;

    /// <summary>
    /// Holds error text from Load's failure paths. It has a public setter, so other code can
    /// overwrite it.
    /// </summary>
    public string StateText
    {
        get { return stateText; }
        set { stateText = value; }
    }

}
