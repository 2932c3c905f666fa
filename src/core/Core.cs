/*
 * Encrypts and restores files with a password, and passes text lines between processes run by the
 * same user. FileCrypt derives the AES key, IV and a check value from the password and a salt with
 * PBKDF2, so restoring needs only the password and the file's 48-byte header. PipeClient writes
 * lines to a named pipe whose name ends with the user name, and PipeServer reads them on its own
 * thread.
 */
namespace lib.jlock.core
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;

    public static class FileCrypt
    {
        /// <summary>
        /// Turns file into file.jlk (salt, check value, AES data) or back, and removes the source;
        /// a wrong password throws before anything is written
        /// </summary>
        public static void Transform(string file, string password, bool encrypt)
        {
            using (var input = File.OpenRead(file))
            using (var aes = Aes.Create())
            {
                byte[] salt = new byte[16], read = new byte[32];
                if (encrypt)
                    RandomNumberGenerator.Create().GetBytes(salt);
                else
                    input.Read(salt, 0, 16);

                // The key, IV and check value are consecutive slices of one PBKDF2 stream, so both
                // directions must take them in this order and with these sizes.
                var key = new Rfc2898DeriveBytes(password, salt, 10000);
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
                byte[] check = key.GetBytes(32);
                // A file shorter than the 48-byte header also counts as a wrong password;
                // otherwise input is left at byte 48, so only the cipher text is copied below.
                if (!encrypt && (input.Read(read, 0, 32) < 32 || !check.SequenceEqual(read)))
                    throw new CryptographicException("Wrong password");

                // Restoring drops only the last extension, so x.txt.jlk becomes x.txt.
                using (var output = File.Create(encrypt ? file + ".jlk" : Path.ChangeExtension(file, null)))
                {
                    if (encrypt)
                        output.Write(salt.Concat(check).ToArray(), 0, 48);
                    using (var crypto = new CryptoStream(output, encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor(), CryptoStreamMode.Write))
                        input.CopyTo(crypto);
                }
            }
            File.Delete(file);
        }
    }

    public class PipeServer
    {
        public event Action<string> PipeMessage;

        /// <summary>
        /// Raises PipeMessage for each line sent, on a background thread
        /// </summary>
        public void Listen(string pipeName)
        {
            new Thread(() =>
            {
                using (var pipe = new NamedPipeServerStream(pipeName + Environment.UserName))
                    while (true)
                    {
                        pipe.WaitForConnection();
                        var reader = new StreamReader(pipe);
                        // ReadLine gives null once the client closes its end; Disconnect then
                        // frees the pipe for the next WaitForConnection.
                        for (string line; (line = reader.ReadLine()) != null;)
                            PipeMessage(line);
                        pipe.Disconnect();
                    }
            }) { IsBackground = true }.Start();
        }
    }

    public class PipeClient
    {
        private StreamWriter writer;

        public PipeClient(string pipeName)
        {
            var pipe = new NamedPipeClientStream(pipeName + Environment.UserName);
            pipe.Connect();
            writer = new StreamWriter(pipe) { AutoFlush = true };
        }

        public void Send(string message)
        {
            writer.WriteLine(message);
        }
    }
}
