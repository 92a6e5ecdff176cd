namespace TorvaNia.Base.Services.PatternAuthentication
{
    /// <summary>
    /// The pattern lock that a PatternValidationView carries to its platform renderer; the
    /// renderer draws it, and nothing in the shared code reads it.
    /// </summary>
    public class PatternValidation
    {
    }
}
