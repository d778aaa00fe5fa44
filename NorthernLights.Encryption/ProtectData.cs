namespace NorthernLights.Encryption
{
    public static class ProtectData
    {
        /* suffix appended to the key under which the salt for the password is stored */
        private static string saltSuffix = "_SALT";
        public static void Protect<T>(string passphrase, string key, T item)
        {
            // An empty passphrase or key, or a null item, leaves storage untouched without any
            // error.
            if (string.IsNullOrEmpty(passphrase) || string.IsNullOrEmpty(key) || item == null)
                return;

            // The salt is saltLength bytes, freshly generated on each call, so saving the same item
            // twice gives different ciphertext.
            int saltLength = 400;

            /* generate a new salt for each password */
            byte[] salt = Core.ByteGenerator.Generate(saltLength);
            /* serialize it to get a valid Json string at the end */
            string serialized = NorthernLights.Serializer.WriteFromObject<T>(item);
            /* turn our serialized data into a byte array */
            byte[] itemBytes = System.Text.Encoding.UTF8.GetBytes(serialized);
            /* turn the passphrase into a byte array */
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(passphrase);
            /* encrypt our object using the passphrase as password and the salt as the, well, salt */
            byte[] encrypted = NorthernLights.Encryption.Symmetric.Encryption.Encrypt(itemBytes, passwordBytes, salt);
            /* convert the encrypted byte array to Base64 */
            string dataValue = System.Convert.ToBase64String(encrypted);
            /* convert the salt to a base64 string */
            string saltValue = System.Convert.ToBase64String(salt);
            /* save the encrypted data and salt as persistent variables */
            PersistentVariables.Set(key, dataValue);
            // The salt is kept next to the data under key + "_SALT", so a caller key ending in
            // "_SALT" can overwrite another entry's salt.
            PersistentVariables.Set(key + saltSuffix, saltValue);
        }

        public static T Unprotect<T>(string passphrase, string key)
        {
            if (string.IsNullOrEmpty(passphrase) || string.IsNullOrEmpty(key))
                return default(T);

            string saltValue = PersistentVariables.Get<string>(key + saltSuffix);
            string dataValue = PersistentVariables.Get<string>(key);
            // The data and the salt are stored under two keys, so if either is missing the entry
            // is treated as absent and default(T) comes back.
            if(string.IsNullOrEmpty(saltValue) || string.IsNullOrEmpty(dataValue))
                return default(T);

            /* convert the salt from Base64 String form to byte array */
            byte[] salt = System.Convert.FromBase64String(saltValue);
            /* convert the encrypted data from Base64 String form to byte array */
            byte[] encrypted = System.Convert.FromBase64String(dataValue);
            /* convert the passphrase string to a byte array */
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(passphrase);
            /* decrypt our object using the passphrase, the salt and out encrypted data */
            byte[] decrypted = NorthernLights.Encryption.Symmetric.Encryption.Decrypt(encrypted, passwordBytes, salt);
            
            // Decrypt must use the same salt that Protect stored for this key; a different
            // passphrase yields bytes that fail to decrypt or do not parse back as T.
            return NorthernLights.Serializer.ReadToObject<T>(System.Text.Encoding.UTF8.GetString(decrypted, 0, decrypted.Length));
        }

        public static void Delete(string key)
        {
            PersistentVariables.Delete(key);
            // Both entries are removed so no orphaned salt is left behind.
            PersistentVariables.Delete(key + saltSuffix);
        }

        public static bool Exists(string key)
        {
            // This checks only the data entry, not the salt, so it can return true where Unprotect
            // returns default(T).
            return PersistentVariables.Exists(key);
        }
    }
}
