namespace PelsaRex.LibX.Core.Globalization;

public interface ILanguageManager
{
    /// <summary>
    /// Switch to best language
    /// </summary>
    /// <param name="userLanguages">Possible languages sorted by user preference.</param>
    string SwitchLanguage(IEnumerable<string>? userLanguages = default);
}


/// <summary>
/// Define what language shall be choosen for user.
/// </summary>
public interface ILanguageDecider
{
    string DefaultLanguage { set; }
    /// <summary>
    /// Choose language for user
    /// </summary>
    /// <param name="userLanguages">Possible languages sorted by user preference.</param>
    /// <returns>Recommend language id for user.</returns>
    string GetLanguage(IEnumerable<string>? userLanguages = default);
}

/// <remarks>
/// Must provider 'TSelf Create()' (Singleton or global state)
/// </remarks>
public interface ILanguageApplierCreator<TSelf>
    where TSelf: ILanguageApplierCreator<TSelf>
{
    /// <summary>
    /// extraApply is an optional callback that is run with the language as well.
    /// </summary>
    static abstract TSelf Create(Action<string>? extraApply = default);
}

public interface ILanguageApplier
{
    void Apply(string language);
}
