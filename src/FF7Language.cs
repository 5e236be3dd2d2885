namespace Solvovio
{
    /// <summary>
    /// The languages a store edition can be set to; Unknown when none can be read.
    /// </summary>
    public enum FF7Language
    {
        Japanese,
        English,
        German,
        Spanish,
        French,
        Unknown
    }
}
