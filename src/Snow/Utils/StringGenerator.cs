using System.Text;

namespace Snow.Utils
{
    /// <summary>
    /// Random alphanumeric ids, such as the per-process tid of the login sync.
    /// </summary>
    public static class StringGenerator
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string GetString(int length = 8)
        {
            System.Random random = new System.Random();
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                sb.Append(Characters[random.Next(Characters.Length)]);
            }
            return sb.ToString();
        }
    }
}
