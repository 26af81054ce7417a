/*
 * Tests TripleDesCrypto and Utils: the cipher's round trip and key length, min, max and parsing
 * with a zero fallback, reading a WMI property, the embedded Items.txt, one formatted entry per
 * item, lowercasing, and MD5 staying deterministic.
 */
using System;
using System.IO;
using System.Management;
using Xunit;

public sealed class UtilsTests
{
    [Fact]
    public void TripleDesRoundTripsAndRefusesABadKey()
    {
        // Twenty-four ASCII characters give a 24-byte key, while "short" below has 5 bytes and
        // must throw.
        string key = "abcdefghijklmnopqrstuvwx";
        // The 16-byte text is exactly two 8-byte TripleDES blocks.
        string cipher = TripleDesCrypto.Encrypt("16 bytes of text", key);

        Assert.NotEqual("16 bytes of text", cipher);
        Assert.Equal("16 bytes of text", TripleDesCrypto.Decrypt(cipher, key));
        // Non-ASCII text checks that the round trip keeps every character.
        Assert.Equal("Grüße", TripleDesCrypto.Decrypt(TripleDesCrypto.Encrypt("Grüße", key), key));
        Assert.ThrowsAny<Exception>(() => TripleDesCrypto.Encrypt("text", "short"));
    }

    [Fact]
    public void ConversionsGiveTheNumberOrZero()
    {
        Assert.Equal(1m, Utils.Min(1m, 2m));
        Assert.Equal(2m, Utils.Max(1m, 2m));
        Assert.Equal(42, Utils.ToInt("42"));
        Assert.Equal(2.5m, Utils.ToDecimal("2.5"));
        // Text that cannot be parsed gives 0 rather than an exception.
        Assert.Equal(0, Utils.ToInt("none"));
        Assert.Equal(0m, Utils.ToDecimal("none"));
    }

    [Fact]
    public void WmiPropertyIsReadOrItsFailureWrapped()
    {
        ManagementObject managementObject = new ManagementObject();
        managementObject.Properties.Add("Name", "disk");

        Assert.Equal("disk", Utils.GetWmiProperty(managementObject, "Name"));
        // Throws<Exception> only matches the base type exactly, so the ManagementException from
        // the indexer must come back wrapped in it.
        Exception ex = Assert.Throws<Exception>(() => Utils.GetWmiProperty(managementObject, "Size"));
        Assert.Equal(EncodedStringTable.ResolveString(905009089), ex.Message);
    }

    [Fact]
    public void EmbeddedResourceGivesItemsTextAndRefusesAnUnknownName()
    {
        using (StreamReader reader = new StreamReader(Utils.GetEmbeddedResource("Items.txt")))
        {
            // The file holds three lines of two tab-separated fields, and each line ends in "\n".
            Assert.Equal("800\t600\n1024\t768\n1280\t720\n", reader.ReadToEnd());
        }

        Assert.ThrowsAny<Exception>(() => Utils.GetEmbeddedResource("Missing.txt"));
    }

    [Fact]
    public void FormattedEntriesHaveOneEntryPerItem()
    {
        // There are three entries, one for each line of Items.txt, and all of them are the same
        // resolved text.
        Assert.Equal(new[] { EncodedStringTable.ResolveString(905017952), EncodedStringTable.ResolveString(905017952), EncodedStringTable.ResolveString(905017952) },
            Utils.GetFormattedEntries());
    }

    [Fact]
    public void NormalizeLowersTheCase()
    {
        Assert.Equal("mixed text", Utils.Normalize("Mixed TEXT"));
    }

    [Fact]
    public void Md5IsTheSameForTheSameText()
    {
        Assert.Equal(Utils.ComputeMd5("password"), Utils.ComputeMd5("password"));
        Assert.NotEqual(Utils.ComputeMd5("password"), Utils.ComputeMd5("passwort"));
    }
}
