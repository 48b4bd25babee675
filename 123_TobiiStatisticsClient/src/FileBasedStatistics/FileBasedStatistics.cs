/*
 * Records statistics entries to one file per session on a dedicated writer thread. Record
 * validates an entry and puts it on a blocking queue. The worker thread is started by the
 * constructor and kept in step with it through a two-party barrier. It writes a header and then
 * drains the queue, one text line per entry, optionally through zlib compression and AES
 * encryption whose key is wrapped with an ElGamal public key. A second thread checks the manager's
 * cache every five minutes and sets a shared flag that stops the writer once the cache is full.
 * Dispose completes the queue so the writer ends with a completion marker, and it can wait for
 * that through the same barrier.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Zlib;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.FileBasedStatistics
{
    public sealed class FileBasedStatistics : IStatistics
    {
        private readonly FileBasedStatisticsManager _manager;
        private readonly ValueConverter _valueConverter;

        /// <summary>
        /// Two participants, the constructing thread and the worker. The first rendezvous holds the
        /// constructor until the worker runs. A second one is used only when
        /// BlockTerminationUntilWritingIsComplete lets Dispose wait for the worker to finish.
        /// </summary>
        private readonly Barrier _workerBarrier;
        private readonly Thread _worker;
        private readonly Thread _cacheMonitor;

        private readonly CancellationTokenSource _tokenSource;
        private readonly Configuration _configuration;
        /// <summary>
        /// Set by the cache monitor thread and read by the worker before each dequeue; once true,
        /// the session file is closed with a cache-full marker.
        /// </summary>
        private bool _haltBecauseCacheFull;

        /// <summary>
        /// Unbounded queue that hands entries from any Record caller to the single worker thread.
        /// </summary>
        private readonly BlockingCollection<Entry> _outputQueue = new BlockingCollection<Entry>();

        public FileBasedStatistics(FileBasedStatisticsManager manager)
        {
            _manager = manager;
            _configuration = manager.Configuration;

            _valueConverter = new ValueConverter();

            _workerBarrier = new Barrier(2);
            _tokenSource = new CancellationTokenSource();
            // This is a foreground thread when BlockTerminationUntilWritingIsComplete is true, so
            // the process cannot exit until the worker returns.
            _worker = new Thread(Worker)
            {
                Name = "Statistics Recorder",
                IsBackground = !_configuration.BlockTerminationUntilWritingIsComplete,
            };
            _cacheMonitor = new Thread(CacheMonitor)
            {
                Name = "Statistics Cache Monitor",
                IsBackground = true,
            };

            // With recording off, neither thread starts and the barrier is skipped; Record then
            // returns early and Dispose finds the worker not alive.
            if (_manager.CurrentRecordingLevel == Level.None)
                return;
        
            _worker.Start();
            _cacheMonitor.Start();

            // Pairs with the worker's first SignalAndWait, so construction returns only once the
            // worker is running.
            _workerBarrier.SignalAndWait();
        }

        /// <summary>
        /// Checks the cache at once and then every five minutes. The first time the cache is full,
        /// it raises the halt flag and the thread ends for good. An exception during the sleep,
        /// such as the abort Dispose issues, also ends it.
        /// </summary>
        private void CacheMonitor()
        {
            while (true)
            {
                if (_manager.CacheFull())
                {
                    // Signal worker to stop writing.
                    _haltBecauseCacheFull = true;
                    return;
                }

                // Check the size of the cache again after 5 minutes.
                try
                {
                    Thread.Sleep(1000 * 60 * 5);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        public IStatisticsManager Manager { get { return _manager; } }

        /// <summary>
        /// Returns the hash as 40 uppercase hex digits, with the dashes BitConverter inserts
        /// removed; the worker feeds it a fresh GUID string to name the session.
        /// </summary>
        public static string SHA1(string textToHash)
        {
            using (var mySHA1 = new SHA1CryptoServiceProvider())
            {
                // Convert the input string to a byte array and compute the hash.
                var data = Encoding.Default.GetBytes(textToHash);
                var hash = mySHA1.ComputeHash(data);
                var hashString = BitConverter.ToString(hash).Replace("-", "");
                return hashString;
            }
        }

        private void Worker()
        {
            _workerBarrier.SignalAndWait();

            // Encrypt and compress or not
            bool compressAndEncrypt = _configuration.CompressAndEncrypt;
            // Each worker run gets a new session ID and so a new file. Prefix and extension follow
            // CompressAndEncrypt, and the manager lists only stat*.enc files for size checks,
            // compaction and upload, so debug .txt files are never counted or uploaded.
            string sessionID = SHA1(Guid.NewGuid().ToString());
            string sessionName;

            if (compressAndEncrypt)
                sessionName = "stat." + _configuration.ApplicationName + "." + sessionID + ".enc";
            else
                sessionName = "debug." + _configuration.ApplicationName + "." + sessionID + ".txt";

            var sessionPath = _manager.StatisticsPath() + "\\" + sessionName;

            // AES IV/KEY generation
            var secureRandom = new SecureRandom();
            // A fresh 128-bit key is generated for every session, so each file has its own AES
            // key.
            var kgp = new KeyGenerationParameters(secureRandom, 128);
            var keyGen = new CipherKeyGenerator();
            keyGen.Init(kgp);
            byte[] aesKey = keyGen.GenerateKey();
            var iv = new byte[16];
            var keyParam = new KeyParameter(aesKey, 0, aesKey.Length);
            var keyParamWithIV = new ParametersWithIV(keyParam, iv);
            // CBC mode over AES with zero-byte padding, set up for encryption; the CipherStream
            // below drives it.
            var aes256 = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesFastEngine()), new ZeroBytePadding());
            aes256.Init(true, keyParamWithIV);

            // The AES key is encrypted with the receiver's ElGamal public key
            var modulus = new BigInteger(
                "205557556837036766823067860722227504383602800076320541926269697976912785696251107949230" +
                "581664737505393592319618817329536531279884402061094047157417485877273652305606258986723" +
                "548927415957389234836504340661508889902360276366248061086779689794633830726728444891318" +
                "554183472738128202317062963481257572400210652426043379757077115961538070482581915790263" +
                "564904127509296302729265340548436468762662159643772067575573097464381920532496564457994" +
                "413698629382719133940027467749436434285350074154945654185282627701610535698907255924050" +
                "653759374149447843438225089762540411732510030144591516267237571665603491470681072389171" +
                "700713");
            var baseOID = new BigInteger(
                "18602220114502885643515227093058100178386337334022532019206422758012821570603439639631169" +
                "110585508250330898452090907712406355224099843191105078054793390737978740198918082039322" +
                "085987108076857514072746043985438389944523439768342161573612812839825622585579097213194" +
                "157721313361159206698982463163477709092441164141528999034759571784201217589943817804126" +
                "900885277284142570461605011165280811428417232328222819856063478153498098207687207094954" +
                "663273856874787453949073880874703703496755748403449815752087973956389555287794894454445" +
                "868105525501291446748458836282732540525428877880795939420673300124935407070830855686645" +
                "810967");
            var generator = new BigInteger(
                "14096024150492378283081645829649091317235232262884224166124197042155291996750584062133" +
                "247006651219693140500151430674552216391934848148086262217501210001060655553584990562568" +
                "576018208918803761504902501785209527247618602808318119450068238433259209206079732809838" +
                "732745049891358455508184461260581911209706452606630558358588354436918249714509633181836" +
                "914139329092892603546351149514367915690391638272397226044798190359328206620735465367237" +
                "313134125368137225981676740514222890426818670132980496163728044744521901886873563309627" +
                "405473471566227577560956456451961297335009828483703485202863137084604651302441231522544" +
                "466671292");
            // The BigInteger named modulus fills the public value of the ElGamal key, while
            // baseOID and generator form the group parameters.
            var dhParam = new ElGamalParameters(baseOID, generator);
            var publicKeyParams = new ElGamalPublicKeyParameters(modulus, dhParam);
            var elgamalEngine = new ElGamalEngine();
            elgamalEngine.Init(/*encryption*/true, new ParametersWithRandom(publicKeyParams, secureRandom));
            // The session AES key is encrypted under this public key and stored in the header, so
            // a reader needs the matching private key to decrypt the body.
            byte[] encryptedAesKey = elgamalEngine.ProcessBlock(aesKey, 0, aesKey.Length);

            // Open file and prepare header
            using (var statFile = new FileStream(sessionPath, FileMode.Create))
            {
                StreamWriter writer;
                if (compressAndEncrypt)
                {
                    // Plain header written before any encryption: the characters T, I, E, R (one
                    // byte each under BinaryWriter's default UTF-8 encoding), a format byte 1, the
                    // encrypted key length as a little-endian UInt16, then the encrypted key
                    // bytes.
                    var binaryWriter = new BinaryWriter(statFile);
                    binaryWriter.Write('T');
                    binaryWriter.Write('I');
                    binaryWriter.Write('E');
                    binaryWriter.Write('R');

                    binaryWriter.Write((Byte) 0x1); // Version
                    binaryWriter.Write((UInt16) (encryptedAesKey.Length));
                    binaryWriter.Write(encryptedAesKey);
                    // Flushes the header into the FileStream before the cipher stream starts
                    // writing to it, so the header stays ahead of the ciphertext.
                    binaryWriter.Flush();

                    // Data flows from StreamWriter text into zlib at level 9, from there into the
                    // AES cipher stream, and then into the file.
                    var cryptStream = new CipherStream(statFile, null, aes256);
                    // Partial flush makes each writer flush push compressed data onward instead of
                    // holding it for more input.
                    var zlibStream = new ZOutputStream(cryptStream, 9) {FlushMode = zlibConst.Z_PARTIAL_FLUSH};
                    writer = new StreamWriter(zlibStream);
                }
                else
                {
                    _configuration.Logger.Info("Writing uncompressed statistics log. These reports will not be uploaded!");
                    writer = new StreamWriter(statFile);
                }

                // Write standard statistics entry header
                writer.WriteLine(_configuration.ApplicationName + "," + _configuration.Version);
                // Together with the line above, the plaintext header is application name and
                // version, the user ID from the manager's user.id file, and the UTC start time in
                // milliseconds.
                writer.WriteLine(_manager.UserID());
                writer.WriteLine(_manager.UTCStartTime);

                // Write statistics entries
                while (true)
                {
                    // Check if we should stop.
                    if (_haltBecauseCacheFull)
                    {
                        // The halt flag is read only here, before each Take, so a halt raised
                        // while Take is blocked takes effect after the next entry arrives.
                        writer.WriteLine("TIS.RECORDING.TERMINATED.CACHEFULL"); 
                        writer.Close();
                        break;
                    }

                    Entry entry;
                    try
                    {
                        // Blocks until an entry arrives; once adding is complete and the queue is
                        // empty this throws and the session ends with a completion marker.
                        entry = _outputQueue.Take();
                    }
                    catch (Exception exception)
                    {
                        // InvalidOperationException follows CompleteAdding on an empty queue and
                        // ObjectDisposedException follows a disposed queue; these and cancellation
                        // count as a normal end, while any other exception is marked as unhandled.
                        if (exception is ObjectDisposedException || exception is InvalidOperationException 
                            || exception is OperationCanceledException )
                            writer.WriteLine("TIS.RECORDING.COMPLETED");
                        else
                            writer.WriteLine("TIS.RECORDING.TERMINATED.UNHANDLEDEXCEPTION");

                        writer.Close();
                        break;
                    }

                    // Entries above the manager's recording level are dropped. Levels run None 0,
                    // All 1, Default 2, VerboseError 3, VerboseUsage 4, so at VerboseError a
                    // VerboseUsage entry is skipped and a Default entry is written.
                    if (entry.Level > _manager.CurrentRecordingLevel)
                        continue;

                    // Line format is time, URL-encoded ID, then each argument through
                    // ValueConverter, comma separated. For example, time 1500, ID "a b", args
                    // {2.5, null} gives 1500,a+b,2.5,null. Null Arguments count as none.
                    var builder = new StringBuilder();
                    builder.Append(entry.Time);
                    builder.Append(",");
                    builder.Append(HttpUtility.UrlEncode(entry.ID));

                    foreach (var argument in entry.Arguments ?? new object[] {})
                    {
                        builder.Append(",");
                        builder.Append(_valueConverter.Convert(argument));
                    }

                    writer.WriteLine(builder);
                    statFile.Flush();
                    writer.Flush();
                }
            }

            // Final rendezvous, matched by the one in Dispose, so Dispose can wait until the file
            // is closed.
            if (_configuration.BlockTerminationUntilWritingIsComplete)
                _workerBarrier.SignalAndWait();
        }

        public void Record(Entry entry)
        {
            if (entry.ID == null)
                throw new ArgumentException("Entry.ID must not be null.");
            // Entries carrying All or None throw, so a recorded entry must have some other level.
            if (entry.Level == Level.All || entry.Level == Level.None)
                throw new ArgumentException("Illegal Level parameter. Must not be ALL nor NONE");
            if (_manager.CurrentRecordingLevel == Level.None)
                return;

            try
            {
                // Once Dispose has completed or disposed the queue, Add throws and the entry is
                // silently dropped.
                _outputQueue.Add(entry);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // Any exception during shutdown is swallowed, so Dispose itself does not throw.
            try
            {
                // Completing the queue lets the worker drain the remaining entries and then end
                // with TIS.RECORDING.COMPLETED.
                _outputQueue.CompleteAdding();
                _tokenSource.Cancel();

                // Waits for the worker's last barrier signal, given after the file is closed; the
                // IsAlive test skips the wait when the worker was never started.
                if (_configuration.BlockTerminationUntilWritingIsComplete && _worker.IsAlive)
                    _workerBarrier.SignalAndWait();

                _outputQueue.Dispose();
                _workerBarrier.Dispose();
                _tokenSource.Dispose();
                // The monitor may be asleep for up to five minutes, so it is aborted rather than
                // joined.
                _cacheMonitor.Abort();

                // After the session ends, the manager clears the cache if recording is off and
                // compacts it if it is full.
                _manager.CacheMaintainance();
            }
            catch (Exception)
            {
            }
        }
    }
}
