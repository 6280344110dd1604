// Stand-in for the sign-in service (an outside account service, not available here): it only holds who is signed in.
namespace SignIn
{
    public static class SignInService
    {
        public static bool IsSignedIn => CurrentUser != null;

        public static string CurrentUser { get; private set; }

        public static void SignIn(string userName)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                CurrentUser = userName;
            }
        }

        public static void SignOut()
        {
            CurrentUser = null;
        }
    }
}
