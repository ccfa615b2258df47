namespace PlayerAccountAccess
{
    /// <summary>
    /// A user of an account: the user name and the business name shown for it.
    /// </summary>
    public class UserNameAndBusinessName
    {
        public string username;

        public string business_name;
    }
}
