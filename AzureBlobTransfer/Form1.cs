/*
 * Reads a CSV whose first line is a header and whose rows give a blob name, a local path, a
 * direction flag "D" or "U" and two more columns, then downloads or uploads each row in order
 * against one container, signing in with a client-secret credential. A first pass adds up the
 * sizes of the "D" blobs, so the second bar can show overall download progress in KiB. A second
 * pass rewrites the CSV at the same path, header first, and appends each processed row with a
 * result code. Downloads report through ProgressTracker, which marshals to the controls with
 * Invoke; uploads report through BlobUploadProgressChange into UploadProgressChanged. start ends
 * by calling Close, and Form1_FormClosing prints esitoFinale to standard output, using finito to
 * tell a close made by the code from the user closing the window.
 */
using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AzureBlobTransfer
 {
    public partial class Form1 : Form
    {
        /// <summary>
        /// Stays 0 until the code is about to call Close itself; Form1_FormClosing reads it to
        /// decide whether the close came from the user.
        /// </summary>
        Int32 finito = 0;

        string account;
        string container;
        string clientId;
        string tenantId;
        string clientSecret;
        string pathcsv;
        /// <summary>
        /// Expected byte count of the current upload, parsed from column 3; it is the denominator
        /// in UploadProgressChanged.
        /// </summary>
        double totalSizeFileUp = 0;
        /// <summary>
        /// "ITA" selects Italian captions; any other value, including empty, selects English.
        /// </summary>
        string lingua = "";
        string esitoFinale = "0";
        /// <summary>
        /// Captions picked once in start and reused by the progress handlers as label prefixes.
        /// </summary>
        string lbl2;
        string lbl3;
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The seven values are stored in command-line order, and start is then called at once, so
        /// every field must be set before the transfer begins.
        /// </summary>
        public void SetArguments(string account, string container, string clientId, string tenantId, string clientSecret, string pathcsv, string lingua)
        {
            this.account = account;
            this.container = container;
            this.clientId = clientId;
            this.tenantId = tenantId;
            this.clientSecret = clientSecret;
            this.pathcsv = pathcsv;
            this.lingua = lingua;
            this.start();
        }

        /// <summary>
        /// async void, so the caller is not awaited. It yields first, so every step runs on the
        /// form's thread through the WinForms synchronization context once Application.Run has
        /// shown the window.
        /// </summary>
        public async void start()
        {
            await System.Threading.Tasks.Task.Yield();
            try
            {
                if (string.Equals(lingua, "ITA"))
                {
                    lbl2 = "Scarica pacchetto";
                    lbl3 = "Totale Download";
                }
                else
                {
                    lbl2 = "Download package";
                    lbl3 = "Total Download";
                }
                label2.Text = lbl2;
                label1.Text = lbl3;


                var blobUri = Environment.GetEnvironmentVariable("AZURE_BLOB_ENDPOINT") ?? "https://" + account + ".blob.core.windows.net";

                // Create a client credential using the tenant ID, client ID, and client secret
                var clientCredential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                // Create a blob client using Azure AD credentials
                var serviceClient = new BlobServiceClient(new Uri(blobUri), clientCredential);

                var containerClient = serviceClient.GetBlobContainerClient(container);

                string[] Lines = { };

                var terms = System.Environment.NewLine;
                if (string.Equals(lingua, "ITA"))
                {
                    label3.Text = @"Inizializzazione del server..."+ terms;
                }
                else
                {
                    label3.Text = @"Init server..." + terms;
                }

                try
                {
                    // The whole file is held in memory here, so the same path can be overwritten
                    // with results further down.
                    Lines = System.IO.File.ReadAllLines(pathcsv);
                }
                catch (Exception ex)
                {
                    esitoFinale = "5";
                    finito = 1;
                    this.Close();
                }



                var data = new string[Lines.Length][];
                int i = 0;

                //--------------------------------------grandezza totale in byte del check------------------------------------

                long byteTOT = 0;

                string line2 = "";
                string first = "";
                string second = "";
                string third = "";
                string fourth = "";
                string fifth = "";
                string esito = "";

                // Row 0 is the header and is skipped. Only "D" rows add to byteTOT, so upload
                // sizes never count toward the overall bar.
                foreach (var line in Lines)
                {
                    if (i != 0)
                    {
                        data[i] = line.Split(',');
                        if (data[i][2].ToString() == "D")
                        {
                            try
                            {
                                // Remove(0, 1) drops the first character of column 0, e.g.
                                // "/in/a.pdf" gives blob name "in/a.pdf"; an empty column throws
                                // ArgumentOutOfRangeException.
                                BlobClient blob = containerClient.GetBlobClient(data[i][0].ToString().Remove(0, 1));
                                if (blob!=null)
                                {
                                    // Fails with RequestFailedException when the blob does not
                                    // exist; the catch then marks the run as failed.
                                    BlobProperties properties = await blob.GetPropertiesAsync();
                                    byteTOT += properties.ContentLength;
                                }
                                else
                                {
                                    esitoFinale = "5";
                                    finito = 1;
                                    this.Close();
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                esitoFinale = "5";
                                finito = 1;
                                this.Close();
                                return;
                            }
                        }
                    }


                    i++;
                }
                //--------------------------------------grandezza totale in byte del check FINE------------------------------------


                i = 0;

                int numFile = Lines.Length - 1;






                // The overall bar counts in KiB, with integer division: download sizes 2048, 1024
                // and 512 give byteTOT 3584 and Maximum 3.
                progressBar2.Maximum = (int)(byteTOT / 1024);

                label3.Text = "File " + i.ToString() + " di " + numFile.ToString();


                Int64 totalizzatore = 0;
                foreach (var line in Lines)
                {
                    if (i == 0)
                    {
                        line2 = line;
                        // WriteAllText truncates the output, leaving only the header, and each
                        // processed row is then appended. Rows whose flag is neither "D" nor "U"
                        // are not written back.
                        System.IO.File.WriteAllText(pathcsv, line2 + System.Environment.NewLine);
                    }

                    data[i] = line.Split(',');
                    if (i != 0)
                    {


                        if (data[i][2].ToString() == "D")
                        {
                            progressBar1.SetState(1);
                            // Only columns 0 to 4 are copied into the result row, so any extra
                            // columns are dropped. A row with fewer than five columns throws here,
                            // outside the inner try, and reaches the outer catch.
                            first = data[i][0].ToString();
                            second = data[i][1].ToString();
                            third = data[i][2].ToString();
                            fourth = data[i][3].ToString();
                            fifth = data[i][4].ToString();
                            esito = "0";

                            //---------------------------------------------------
                            var folderName = data[i][1].ToString();

                            var filePath = data[i][0].ToString().Remove(0, 1);

                            // Column 1 is the local folder for downloads, e.g. folder "C:\out"
                            // with blob "in/a.pdf" gives "C:\out\in/a.pdf", and CreateDirectory
                            // below creates "C:\out\in".
                            var downloadFilePath = Path.Combine(folderName, filePath);

                            progressBar1.Value = 0;
                            progressBar1.Maximum = 100;
                            try
                            {
                                esito = "1";
                                var blob = containerClient.GetBlobClient(filePath);

                                // Ensure directory exists
                                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(downloadFilePath));

                                // Fetch blob properties to get the size
                                var properties = await blob.GetPropertiesAsync();
                                var size = properties.Value.ContentLength;
                                // Set up the download with progress
                                var response = await blob.DownloadStreamingAsync(new HttpRange(0, size > 0 ? size : (long?)null), new BlobRequestConditions(), false, new ProgressTracker(progressBar1, label2, size, progressBar2, (totalizzatore), lbl2, label1, lbl3, byteTOT), CancellationToken.None);

                                // Running total for the next row's tracker, e.g. after files of
                                // 2048 and 1024 bytes the third tracker starts from 3072.
                                totalizzatore = totalizzatore + size;

                                using (var content = response.Value.Content)
                                using (var fileStream = File.Create(downloadFilePath))
                                {
                                    await content.CopyToAsync(fileStream);
                                }
                                // "3" marks success; each catch below sets "5" instead.
                                esito = "3";
                            }
                            catch (Exception ex)
                            {
                                esito = "5";
                                line2 = first + "," + second + "," + third + "," + fourth + "," + fifth + "," + esito;
                                System.IO.File.AppendAllText(pathcsv, line2 + System.Environment.NewLine);
                                esitoFinale = "5";
                                finito = 1;
                                this.Close();
                                return;
                            }

                            line2 = first + "," + second + "," + third + "," + fourth + "," + fifth + "," + esito;
                            System.IO.File.AppendAllText(pathcsv, line2 + System.Environment.NewLine);

                        }
                        else if (data[i][2].ToString() == "U")
                        {
                            progressBar1.SetState(2);

                            first = data[i][0].ToString();
                            second = data[i][1].ToString();
                            third = data[i][2].ToString();
                            fourth = data[i][3].ToString();
                            fifth = data[i][4].ToString();
                            esito = "0";


                            var folderName = data[i][1].ToString();

                            var filePath = data[i][0].ToString().Remove(0, 1);

                            // For uploads, column 1 is the full local file path, not a folder.
                            var uploadFilePath = folderName;


                            BlobClient blobClient = containerClient.GetBlobClient(filePath);


                            {
                                try
                                {
                                    esito = "1";
                                    // Parsed with the current culture. Non-numeric text throws
                                    // FormatException, which is caught below and recorded as "5".
                                    totalSizeFileUp = Double.Parse(data[i][3].ToString());

                                    // A new handler is made for each row, so subscriptions don't
                                    // pile up across uploads. Progress<long> captures the
                                    // synchronization context current at construction, here the
                                    // form's, so UploadProgressChanged runs on the UI thread.
                                    var progressHandler = new BlobUploadProgressChange(blobClient);
                                    progressHandler.ProgressChanged += UploadProgressChanged;



                                    var uploadOptions = new BlobUploadOptions
                                    {
                                        ProgressHandler = progressHandler
                                    };



                                    await blobClient.UploadAsync(uploadFilePath, uploadOptions);

                                    esito = "3";
                                }
                                catch (Exception ex)
                                {
                                    esito = "5";
                                    line2 = first + "," + second + "," + third + "," + fourth + "," + fifth + "," + esito;
                                    System.IO.File.AppendAllText(pathcsv, line2 + System.Environment.NewLine);
                                    esitoFinale = "5";
                                    finito = 1;
                                    this.Close();
                                    return;
                                }
                                line2 = first + "," + second + "," + third + "," + fourth + "," + fifth + "," + esito;
                                System.IO.File.AppendAllText(pathcsv, line2 + System.Environment.NewLine);
                            }
                        }

                    }
                    // Runs after every row, header included, so the label shows the 1-based number
                    // of the row about to be handled, counted against all rows except the header.
                    label2.Text = lbl2;
                    i++;
                        label3.Text = "File " + i.ToString() + " di " + numFile.ToString();
                }
                // Both bars and labels are reset before esitoFinale is set to "3", and start ends
                // with Close.
                progressBar1.Value = 0;
                    progressBar2.Value = 0;

                    label1.Text = lbl3;
                    label3.Text = "";

                    esitoFinale = "3";
            }
            catch (Exception ex)
            {
                esitoFinale = "5";
                finito = 1;
                this.Close();
            }
            finito = 1;
            this.Close();
          

        }

        /// <summary>
        /// Writes the truncated integer percentage to label2, without a percent sign, and returns
        /// the unrounded value, e.g. total 2000 and current 500 give "... : 25" and 25.0.
        /// </summary>
        private double GetProgressPercentage(double totalSize, double currentSize)
        {

            label2.Text = lbl2+" : "+((int)((currentSize / totalSize) * 100)).ToString();
            return (currentSize / totalSize) * 100;
        }

        /// <summary>
        /// The (int) cast truncates, e.g. 99.7 becomes 99. Value must stay within 0..100 or the
        /// setter throws, so column 3 must not be smaller than the bytes actually uploaded.
        /// </summary>
        private void UploadProgressChanged(object sender, long bytesUploaded)
        {

            progressBar1.Value = (int)GetProgressPercentage(totalSizeFileUp, bytesUploaded);
            // The step down and back up leaves Value unchanged; the > 0 guard keeps it from going
            // below Minimum, which would throw.
            if (progressBar1.Value > 0)
            {
                progressBar1.Value = progressBar1.Value - 1;
                progressBar1.Value = progressBar1.Value + 1;
            }

        }

        /// <summary>
        /// One instance per download. It implements IProgress&lt;long&gt; directly, so Report may
        /// run on an SDK thread, which is why every control update goes through Invoke.
        /// </summary>
        private class ProgressTracker : IProgress<long>
        {
            private readonly long _totalLength;
            private ProgressBar _progressBar1;
            private ProgressBar _progressBar2;
            private Label _label1;
            private Label _label2;
            private Int64 _totProgBar2;
            private String _lbl2;
            private String _lbl3;
            private Int64 _byteTOT;
            /// <summary>
            /// Starts at -100, so the first report, at 0 or more, always passes the
            /// more-than-one-point test and draws the bars.
            /// </summary>
            private double _progress = -100;

            public ProgressTracker(ProgressBar progressBar1, Label label2, long totalLength, ProgressBar progressBar2, Int64 totProgBar2, string lbl2, Label label1, string lbl3, Int64 byteTOT)
            {
                _totalLength = totalLength;
                _progressBar1 = progressBar1;
                _label2 = label2;
                _progressBar2 = progressBar2;
                _totProgBar2 = totProgBar2;
                _lbl2 = lbl2;
                _label1 = label1;
                _lbl3 = lbl3;
                _byteTOT = byteTOT;
            }


            public void Report(long value)
            {
                double prg = ((value / (double)_totalLength) * 100);

                // Overall percentage across the downloads, e.g. byteTOT 3584, _totProgBar2 3072
                // and value 256 give 92.8, which the label shows as "92%".
                double prgLvl2 = (((_totProgBar2 + value) / (double)_byteTOT) * 100);

                // Controls are updated only when the per-file percentage has moved by more than
                // one point since the last update, e.g. 0 draws, 0.5 does not, 1.5 does.
                if (Math.Abs(prg - _progress) > 1)
                {
                    _progress = prg;
                    // Update UI with progress
                    this._progressBar1.Invoke(new Action(() =>
                    {
                        _progressBar1.Value = (int)Math.Round(_progress, 0);
                        if (_progressBar1.Value > 0)
                        {
                            _progressBar1.Value = _progressBar1.Value - 1;
                            _progressBar1.Value = _progressBar1.Value + 1;
                        }
                    }));
                    this._label1.Invoke(new Action(() =>
                    {
                        _label1.Text = _lbl3 + " : " + ((int)prgLvl2).ToString() + "%";
                    }));
                    this._label2.Invoke(new Action(() =>
                    {
                        _label2.Text = _lbl2 + " : " + $"{ (int)Math.Round(_progress, 0)}%";
                    }));
                    this._progressBar2.Invoke(new Action(() =>
                    {
                        // Same KiB units as the Maximum set in start, e.g. (3072 + 256) / 1024 =
                        // 3.
                        _progressBar2.Value = (int)((_totProgBar2 + value) / 1024);
                        if (_progressBar2.Value > 0)
                        {
                            _progressBar2.Value = _progressBar2.Value - 1;
                            _progressBar2.Value = _progressBar2.Value + 1;
                        }
                    }));
                }
            }
        }


        /// <summary>
        /// Wraps a BlobClient in a Progress&lt;long&gt; so it can be passed to
        /// BlobUploadOptions.ProgressHandler; its ProgressChanged event carries the bytes uploaded
        /// so far.
        /// </summary>
        public class BlobUploadProgressChange : Progress<long>
        {
            private readonly BlobClient _blobClient;

            public BlobUploadProgressChange(BlobClient blobClient)
            {
                _blobClient = blobClient;
            }

            public BlobClient BlobClient => _blobClient;
        }

        /// <summary>
        /// Raised both by the code's Close calls and by the window's close box; only the latter
        /// leaves finito at 0.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            /*
             esitoFinale
                    // 3 OK
                    // 5 PROBLEMA SCONOSCIUTO               
                    // 4 CLOSE CON X            */
            if (finito == 0)
            {
                esitoFinale = "4";
            }
            // The single line on standard output, read by whatever started the process.
            Console.WriteLine(esitoFinale);
        }
    }
    public static class ProgressBarColor
    {
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr w, IntPtr l);

        /// <summary>
        /// Extension method on ProgressBar. The state value goes unchanged as the message's wParam
        /// to the bar's native handle, and reading Handle creates it if needed.
        /// </summary>
        public static void SetState(this ProgressBar p, int state)
        {
            SendMessage(p.Handle, 1040, (IntPtr)state, IntPtr.Zero);
        }
    }
}
