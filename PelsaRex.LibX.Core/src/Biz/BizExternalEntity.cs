/*
 * Refers to an entity held elsewhere by a Module value plus an external key, with a way to clear
 * it and test it.
 */
namespace PelsaRex.LibX.Core.Biz;

public interface IExternalEntity
{
    object? Module { get; set; }
    object? ExternalPK { get; set; }
    void Clear();

    bool IsValid { get; }
}

public class BizExternalEntity : IExternalEntity
{
    public object? Module { get; set; }
    public object? ExternalPK { get; set; }

    public virtual void Clear()
    {
        Module = default;
        ExternalPK = default;
    }

    /// <summary>
    /// In this base class validity depends only on ExternalPK, so a null Module is still valid and
    /// the base Clear always leaves the entity invalid.
    /// </summary>
    public virtual bool IsValid => ExternalPK != null;
}
