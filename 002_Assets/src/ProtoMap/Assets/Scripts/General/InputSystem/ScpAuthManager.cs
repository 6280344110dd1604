/// <summary>
/// Tells whether a user is signed in; the input pipeline is closed while nobody is.
/// </summary>
public static class ScpAuthManager
{
    public static bool IsLoggedIn()
    {
        return global::SignIn.SignInService.IsSignedIn;
    }
}
