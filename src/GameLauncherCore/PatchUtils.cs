/*
 * Static helpers for VersionInfo XML: one shared XmlSerializer reads a manifest from a string or
 * file and writes one to disk. ComputeSha256Async gives the lowercase hex SHA-256 that the
 * download manager compares with manifest hashes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GameLauncherCore;

public static class PatchUtils
{
    private static readonly XmlSerializer _serializer = new(typeof(VersionInfo));

    public static VersionInfo DeserializeXMLToVersionInfo(string xml)
    {
        using var reader = XmlReader.Create(new StringReader(xml));
        return (VersionInfo)_serializer.Deserialize(reader);
    }

    public static VersionInfo GetVersionInfoFromPath(string path)
    {
        return DeserializeXMLToVersionInfo(File.ReadAllText(path));
    }

    /// <summary>Writes the VersionInfo as indented UTF-8 XML, creating the folder if needed.</summary>
    public static void SerializeVersionInfoToXML(VersionInfo versionInfo, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        var namespaces = new XmlSerializerNamespaces();
        // An empty prefix for the empty namespace stops the serializer from adding its default xsi
        // and xsd declarations to the root.
        namespaces.Add(string.Empty, string.Empty);
        // UTF8Encoding(false) writes no byte-order mark.
        using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
        _serializer.Serialize(writer, versionInfo, namespaces);
    }

    /// <summary>Lowercase hex SHA-256 of a file's content.</summary>
    public static async Task<string> ComputeSha256Async(string filePath, CancellationToken cancellationToken = default)
    {
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken));
    }
}
