namespace LanroRen.PasswordManager
{
    public class PasswordManager
    {
        public PasswordManager()
        {
        }
    }
}
