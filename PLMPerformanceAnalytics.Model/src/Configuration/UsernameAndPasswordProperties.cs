/*
 * Keeps login values non-null for readers and the password encrypted: PasswordEncrypted runs
 * values through EncryptIfPlaintext on both set and get, which encrypts only non-empty text that
 * JF_Encryption does not already report as encrypted.
 */
using VALSALOR.Tools;
using System.Xml.Serialization;

namespace PLMPerformanceAnalytics.Model.Configuration;

internal class UsernameAndPasswordProperties
{
    private string? username;
    private string? passwordEncrypted;
    private string? passwordFileNameOrPath;

    public string Username { get => username ?? ""; set => username = value ?? ""; }
    public string PasswordEncrypted { get => EncryptIfPlaintext(passwordEncrypted ?? ""); set => passwordEncrypted = EncryptIfPlaintext(value); }
    public string PasswordFileNameOrPath { get => passwordFileNameOrPath ?? ""; set => passwordFileNameOrPath = value ?? ""; }

    private string EncryptIfPlaintext(string? text)
    {
        if (!string.IsNullOrEmpty(text) && !JF_Encryption.IsEncrypted(text))
            return JF_Encryption.Encrypt(text);
        // Null or empty text passes through unchanged, so setting null stores null, which the
        // PasswordEncrypted getter then returns as an empty string.
        return text;
    }
}

public interface IMeasurementJobUsernameAndPassword
{
    string MeasurementJobUsername { get; set; }
    string MeasurementJobPasswordEncrypted { get; set; }
}
