/*
 * Reads every dongle on one port and turns each one's memory into a Dongle2, then wraps the list
 * in a LicenseSummary. GetDongles initializes the native API and gets the dongle count. For each
 * dongle number it calls GetRawDongle to read and decrypt the memory into an int array, and fixed
 * word positions in that array give the licenses, validity and holder text. The serial number
 * comes from a separate call, and the API is released before returning.
 */
using System.Text;
using System.Threading;

internal class DongleReader
{
    internal static short port = 85;
    internal static int accessCode = 3897886; 
    /// <summary>
    /// Length of the holder text in bytes; 24 bytes are six ints.
    /// </summary>
    internal static int dataSize = 24;

    /// <summary>
    /// Instance lock, so only calls on the same DongleReader are serialized between init and
    /// release.
    /// </summary>
    private Lock padlock = new();
    public LicenseSummary GetDongles()
    {
        lock(padlock)
        {
            var attachedDongles = new List<Dongle2>();
            var initResult = MatrixApi.InitDongleApi();

            // On ARM nothing was initialized, so an empty summary is returned without calling
            // ReleaseDongleApi.
            if(initResult == null) return new(new()); //windows arm
            
            if (initResult < 0)
            {
                System.Diagnostics.Debugger.Break();
            }
            var count = MatrixApi.DongleCount(port);
            //negative means error. 
            if (count > 0)
            {
                // Dongle numbers are 1-based and run up to count inclusive; a zero or negative
                // count reads none.
                for (short i = 1; i <= count; i++)
                {
                    // Any failure while reading this dongle drops only this dongle, and the loop
                    // still reaches ReleaseDongleApi.
                    try
                    {
                    var rawDongle = GetRawDongle(i);
                    var license = GetLicenses(rawDongle);
                    var serialNumber = MatrixApi.DongleReadSerialNumber(accessCode, i, port);
                    var holder = GetLicenseHolder(rawDongle);
                    var validity = GetValidity(rawDongle);
                    var value = new Dongle2(i)
                    {
                        Licenses = license,
                        SerialNumber = serialNumber,
                        LicenseHolder = holder,
                        Validity = validity
                    };
                    attachedDongles.Add(value);
                    }catch{}
                }
            }
            else if (count < 0)
            {
                if (initResult < 0)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }

            initResult = MatrixApi.ReleaseDongleApi();
            if (initResult < 0)
            {
                System.Diagnostics.Debugger.Break();
            }
            
            return new LicenseSummary(attachedDongles);
        }
    }
    private int[] GetRawDongle(short aQty)
    {
        var lengthResult = MatrixApi.DongleMemSize(aQty, port);
        if (lengthResult <= 0)
        {
            throw new Exception("einzelne Dongles konnten nicht ausgelesen werden," +
                                "nach Anzahl fragen schlug fehl, Dongle Nr: " + aQty + ".");
        }

        // The size divided by four is the int count, so 96 gives 24. A size of 1 to 3 gives an
        // empty array, readMemory[0] then throws, and GetDongles drops the dongle.
        short byteLength = (short)(lengthResult / 4); 
        int[] readMemory = new int[byteLength];
        var dataResult = MatrixApi.ReadData(accessCode, ref readMemory[0], byteLength, aQty, port);  
        if (dataResult < 0)
        {
            throw new Exception("einzelne Dongles konnten nicht ausgelesen werden," +
                                "ablesen schlug fehl, Dongle Nr: " + aQty + ".");
        }
        // Decrypts in place, so the returned array holds the decoded words.
        var decryptResult = MatrixApi.DecryptData(accessCode, ref readMemory[0], aQty, port);
        if (decryptResult < 0)
        {
            throw new Exception("einzelne Dongles konnten nicht ausgelesen werden," +
                                "Entschlüsselung schlug fehl, Dongle Nr: " + aQty + ".");
        }
        return readMemory;
    }


    private int GetLicenses(int[] rawDongle)
    {
        // Word 0 holds the license bits that LicenseSummary ORs together and filters.
        return rawDongle[0];
    }
    private string GetLicenseHolder(int[] rawDongle)
    {
        // With dataSize 24 this is 9, so words 9 to 14 are read; an array with fewer than 15 ints
        // throws, and the dongle is dropped.
        int startsAt = 15 - dataSize / 4;
        int arrayLength = dataSize / 4;
        char[] resultCharacters = new char[dataSize];
        int index = 0; 
        for (int i = 0; i < arrayLength; i++)
        {
            byte[] bytes = BitConverter.GetBytes(rawDongle[startsAt + i]);
            for (int j = 0; j < bytes.Length; j++)
            {
                // Bytes come in BitConverter's machine byte order, and each byte becomes the char
                // with the same code. Trim removes only surrounding whitespace.
                resultCharacters[index] = (char)bytes[j];
                index++;
            }
        }
        var result = new string(resultCharacters);
        return result.Trim();
    }

    /// <summary>
    /// Shifts word 1 left by four bits and adds word 2 to get a tick count. Negative sums clamp to
    /// zero, and zero ticks become DateTime.MaxValue, which Dongle2.Expires reads as no expiry.
    /// </summary>
    private DateTime GetValidity(int[] rawDongle)
    {
        long timespan = rawDongle[1];
        timespan = rawDongle[1] << 4;
        timespan += rawDongle[2];
        if (timespan < 0) timespan = 0;
        DateTime result = new DateTime(timespan);
        if (result == DateTime.MinValue)
        {
            result = DateTime.MaxValue;
        }
        return result;
    }
}
