using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// A key/value store kept as one JSON object per file, in the working directory, under the name
/// given (KaboomManager uses "ArcadeCoins" and "ArcadeTickets"). It lets coins and owed tickets
/// survive a power cut: Save writes a temporary file, flushes it to the disk and then renames it
/// over the old one, so a crash leaves either the old or the new file.
/// </summary>
public class KaboomBackup
{
    /// <summary>
    /// The values of the last Load, or those to Save. Strings, whole numbers (long), other numbers
    /// (double), bools and nulls; read numbers back with ReturnExtensions.
    /// </summary>
    public Dictionary<string, object> mo_JSONData;

    private const string s_TempExtension = ".tmp";

    public KaboomBackup()
    {
        mo_JSONData = new Dictionary<string, object>();
    }

    /// <summary>
    /// False when the file can't be written; the previous file is then left as it was.
    /// </summary>
    public bool Save(string i_FileName)
    {
        string l_TempFileName = i_FileName + s_TempExtension;

        try
        {
            byte[] l_Bytes = JsonSerializer.SerializeToUtf8Bytes(mo_JSONData, new JsonSerializerOptions { WriteIndented = true });

            using (FileStream l_Stream = new FileStream(l_TempFileName, FileMode.Create, FileAccess.Write))
            {
                l_Stream.Write(l_Bytes, 0, l_Bytes.Length);
                l_Stream.Flush(true);
            }
            File.Move(l_TempFileName, i_FileName, true);
            return true;
        }
        catch (Exception l_Exception) when (l_Exception is IOException || l_Exception is UnauthorizedAccessException || l_Exception is NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Replaces mo_JSONData with the file's content. False, with mo_JSONData unchanged, when the
    /// file is missing, unreadable or not a JSON object.
    /// </summary>
    public bool Load(string i_FileName)
    {
        if (!File.Exists(i_FileName))
        {
            return false;
        }

        try
        {
            using (JsonDocument l_Document = JsonDocument.Parse(File.ReadAllBytes(i_FileName)))
            {
                if (l_Document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return false;
                }

                Dictionary<string, object> l_Data = new Dictionary<string, object>();
                foreach (JsonProperty l_Property in l_Document.RootElement.EnumerateObject())
                {
                    l_Data[l_Property.Name] = ToValue(l_Property.Value);
                }
                mo_JSONData = l_Data;
                return true;
            }
        }
        catch (Exception l_Exception) when (l_Exception is IOException || l_Exception is UnauthorizedAccessException || l_Exception is JsonException)
        {
            return false;
        }
    }

    private static object ToValue(JsonElement i_Element)
    {
        long l_Integer;

        switch (i_Element.ValueKind)
        {
            case JsonValueKind.String:
                return i_Element.GetString();
            case JsonValueKind.Number:
                if (i_Element.TryGetInt64(out l_Integer))
                {
                    return l_Integer;
                }
                return i_Element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            case JsonValueKind.Null:
                return null;
            default:
                // Nested objects and arrays are kept as their JSON text.
                return i_Element.GetRawText();
        }
    }
}
