/*
 * Runs a self-updating client. On load it minimizes the window and starts a worker thread that
 * resolves the update host and opens a TCP connection. The worker then steps through a fixed
 * prompt-and-reply exchange in 1024-byte frames, each carrying a length-prefixed, scrambled UTF-8
 * string. When the server reports a version numerically higher than the one in the local config
 * file, the worker downloads the package in 1024-byte blocks, echoing each block back, and writes
 * it to disk. It then uninstalls the current program through msiexec by product code and installs
 * the new package. A second thread samples a shared block counter once a second to show transfer
 * speed, while every status line goes to the list box through Invoke and to an append-only log
 * file.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace UPDATE
{
    public partial class UPDATE:Form
    {
        /// <summary>
        /// Holds the config lines returned by Load_Config; each update pass replaces this array,
        /// and unused slots stay null, which Split_String treats as the end of data.
        /// </summary>
        String[] config_data=new String[64];

        /// <summary>
        /// Counts passes of the connection loop and is only ever incremented, so the three-retry
        /// limits on install, uninstall and write failures apply across the whole run, not per
        /// failure.
        /// </summary>
        int TryAg_update;

        //软件路径配置路径
        readonly string ConfigPath = Application.StartupPath + @"\Config.ini";

        //连接信息配置
        readonly string IDName = "AlneraCloud";
        /// <summary>
        /// Sent in scrambled form as the reply to the server's "password" prompt, just as IDName is
        /// the reply to its "id" prompt.
        /// </summary>
        readonly string IDPassword = "YOUR_ID_PASSWORD";
        readonly string license = "YOUR_LICENSE_KEY";
        /// <summary>
        /// Resolved through DNS at the start of every connection pass; only the first returned
        /// address is used, together with IPport.
        /// </summary>
        readonly string HTTP = "update.alnera.example";
        /// <summary>
        /// Overwritten by the first DNS result on each pass; if resolution throws, the address from
        /// the previous pass, or this initial one, is kept.
        /// </summary>
        IPAddress IPadd = IPAddress.Parse("127.0.0.1");
        readonly int IPport = 6567;
        /// <summary>
        /// Full path of the installed executable, built from the software_name config key; whether
        /// this file exists is how UninstallFile and InstallFile judge success.
        /// </summary>
        string AlarmPath;
        /// <summary>
        /// Value of the equipment_application config key, sent to the server so that it can answer
        /// with the current version for that application.
        /// </summary>
        string AlarmName;
        /// <summary>
        /// Local version from the software_version config key, compared against NewVersion as text
        /// first and then as a number.
        /// </summary>
        string AlarmVersion;
        string SoftName;
        /// <summary>
        /// Version string returned by the server; an empty reply ends the pass before it is stored.
        /// </summary>
        string NewVersion;
        /// <summary>
        /// Product code from the config, passed to msiexec /x with any double quotes removed.
        /// </summary>
        string ProCode;

        //卸载安装文件配置
        readonly string msi_setup = @"C:\msiexec.exe";
        /// <summary>
        /// The downloaded package is written here and given to msiexec /i; it is deleted before
        /// each download, after each install attempt and when the form closes.
        /// </summary>
        readonly string alarm_setup = "C:/setup.msi";
        readonly string win_MSI_setup = @"C:\Windows\System32\msiexec.exe";
        /// <summary>
        /// Set in UPDATE_Load to 913 × (Year + Month × Day) as decimal text, so the value changes
        /// from day to day.
        /// </summary>
        string Password;

        /// <summary>
        /// Index of the last block copied by the transfer loop; Client_Connect writes it and
        /// ShowFileSpeed reads it on another thread, and since a block is 1024 bytes it doubles as
        /// kilobytes received.
        /// </summary>
        int FileReceived;
        /// <summary>
        /// Item count captured right after ShowFileSpeed adds its progress line; Client_Connect
        /// compares it with the live count to tell whether that line is still showing when the
        /// transfer ends.
        /// </summary>
        int ListBoxItemCount;
        /// <summary>
        /// Set once the uninstall step succeeds and never cleared, so retries after a failed
        /// install go straight to installing.
        /// </summary>
        bool Uninstalled;

        //构造函数
        public UPDATE()
        {
            // Creates the designer controls; this must run before any ShowData call reaches
            // ListBox_update.
            InitializeComponent();
        }

        //UPDATE加载时执行，启动服务端通讯
        private void UPDATE_Load(object sender, EventArgs e)
        {
            //加载连接许可证
            Password = Convert.ToString(((DateTime.Now.Year) * 913) + ((DateTime.Now.Month) * (DateTime.Now.Day) * 913));
            // A pass that completes breaks out at once; a pass that throws is shown and logged,
            // waits 200 ms and runs again, and once more than ten passes have been counted
            // Application.Exit is requested.
            int z = 0;
            do
            {
                z = z + 1;
                try
                {
                    ShowData("读取许可证文件");
                    if (true)
                    {
                        break; 
                    }

                }
                catch (Exception ex)
                {
                    ShowData("AlneraCloud<LoadLicense>：" + "[" + ex.Message);
                    SaveData("AlneraCloud<LoadLicense>：" + "[" + ex.Message);
                }
                Thread.Sleep(200);
                if (z > 10)
                {
                    Application.Exit();
                }
            } while (true);

            //最小化窗体
            this.Invoke(new Action(() =>
            {
                // Load runs on the UI thread, so the surrounding Invoke executes at once; the
                // window stays minimized until a verified package is about to be written.
                this.WindowState = FormWindowState.Minimized;
            }));

            Thread.Sleep(100);

            // The network work runs on its own foreground thread so the form keeps responding;
            // every UI update from that thread goes through Invoke, which blocks the worker until
            // the UI thread has run it.
            Thread clientthread = new Thread(Client_Connect);      //设置连接线程
            clientthread.Start();                                         //开始连接
        }

        //UPDATE关闭时执行
        private void UPDATE_FormClosing(object sender, FormClosingEventArgs e)
        {
            //删除安装文件
            (new FileInfo(msi_setup)).Delete();
            (new FileInfo(alarm_setup)).Delete();

            //退出进程
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
            Application.ExitThread();
            Application.Exit();
        }

        //UPDATE关闭时执行
        private void UPDATE_FormClosed(object sender, FormClosedEventArgs e)
        {
            //退出进程
            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
            Application.ExitThread();
            Application.Exit();
        }

        //客户端通讯
        private void Client_Connect()
        {
            //通讯命令
            String Command = null;

            //文件大小
            int FileLength = 0;
            // Whole kilobytes, for display only; the integer division happens before conversion,
            // so 2500 bytes shows as 2.
            double ShowFileLength;

            //发送缓冲区/接收缓冲区
            byte[] SendData = new Byte[1024];
            // Every frame in both directions is exactly 1024 bytes; RecData is zeroed before each
            // receive, so if the peer closes early, the unfilled tail reads as zeros rather than
            // as bytes from the previous frame.
            byte[] RecData = new Byte[1024];

            //通信协议
            Socket newsocket = null;

            //尝试连接服务器
            do
            {
                // Incremented once per pass; the new value appears in the first status line of the
                // pass and is checked by the retry limits further down.
                TryAg_update = TryAg_update + 1;
                this.Invoke(new Action(() =>
                {
                    // Clearing the list at the start of each pass leaves only the current attempt
                    // visible, while SaveData keeps the full history in the log file.
                    ListBox_update.Items.Clear();
                }));
                ShowData("服务器通讯开始，当前第[" + TryAg_update.ToString() + "]次尝试！");

                //通信协议声明
                newsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                //DNS解析地址
                try
                {
                    // GetHostEntry can return several addresses, but only the first one is tried.
                    IPHostEntry iphostentry = Dns.GetHostEntry(HTTP);
                    IPadd = iphostentry.AddressList[0];        //创建IP                  
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE001>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE001>：" + ClientErrorEX.Message);
                    Application.Exit();
                }

                //IP地址成功，开始创建连接
                try
                {
                    IPEndPoint endpoint = new IPEndPoint(IPadd, IPport);      //创建节点
                    // Connect blocks the worker; the 10-second timeouts set afterwards govern
                    // every later Send and Receive, so a silent server raises a SocketException
                    // that the matching catch turns into a break.
                    newsocket.Connect(endpoint);      //开始连接
                    newsocket.SendTimeout = 10000;
                    newsocket.ReceiveTimeout = 10000;
                    ShowData("服务器连接成功，发送请求！");
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE002>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE002>：" + ClientErrorEX.Message);
                    Application.Exit();
                }

                //开启数据交换
                try
                {
                    // Opening request. From here the steps run in strict order: send the request,
                    // expect "id", send IDName, expect "password", send IDPassword, expect
                    // "[Equipment Application]". Any other reply leaves the loop, which ends in a
                    // socket shutdown and Application.Exit.
                    newsocket.Send(ConvertSed_Head(Encryption_String("[BRIRATIA UPDATE]",true)));                        //发送请求命令
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE003>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE003>：" + ClientErrorEX.Message);
                    break;
                }

                //验证身份
                try
                {
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);                         //返回验证名
                    // Each received frame is decoded in reverse order of sending: ConvertRec_Head
                    // takes the payload out using the length prefix, and Decryption_String
                    // unscrambles it.
                    Command = Decryption_String(ConvertRec_Head(RecData), true);
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE004>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE004>：" + ClientErrorEX.Message);
                    break;
                }

                // Ordinal string comparison, so a reply differing only in case or by an extra
                // character still ends the session.
                if (Command != "id")
                {
                    break;
                }

                try
                {
                    newsocket.Send(ConvertSed_Head(Encryption_String(IDName,true)));                  //发送验证名
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE005>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE005>：" + ClientErrorEX.Message);
                    break;
                }

                //HOME名称确认正常
                try
                {
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);                         //返回验证码
                    Command = Decryption_String(ConvertRec_Head(RecData),true);
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE006>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE006>：" + ClientErrorEX.Message);
                    break;
                }

                if (Command != "password")
                {
                    break;
                }

                try
                {
                    newsocket.Send(ConvertSed_Head(Encryption_String(IDPassword,true)));                   //发送验证码
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE007>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE007>：" + ClientErrorEX.Message);
                    break;
                }

                //HOME验证码确认正常，开始通讯
                try
                {
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);
                    Command = Decryption_String(ConvertRec_Head(RecData),true);              //返回确认信息
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE008>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE008>：" + ClientErrorEX.Message);
                    break;
                }

                if (Command != "[Equipment Application]")
                {
                    break;
                }

                //删除旧安装文件
                (new FileInfo(msi_setup)).Delete();
                (new FileInfo(alarm_setup)).Delete();

                //读取应用名/执行路径
                config_data = Load_Config();                                                        //加载Config

                // A config line matches only when the text before its first '=' equals the key
                // exactly; a key that is missing leaves its field null.
                Split_String(config_data, "equipment_application", ref AlarmName);                        
                Split_String(config_data, "software_version", ref AlarmVersion);
                Split_String(config_data, "software_name", ref SoftName);
                Split_String(config_data, "application_proCode", ref ProCode);

                // With software_name missing, SoftName is null and the path becomes the startup
                // folder followed by "\.exe".
                AlarmPath = Application.StartupPath + @"\" + SoftName + ".exe";             //获取运行文件名

                ShowData("Equipment Application: " + AlarmName);
                ShowData("Software Version: " + AlarmVersion);
                ShowData("Software Name: " + SoftName);
                ShowData("Application ProCode: " + ProCode);
                ShowData("Application Path:" + AlarmPath);

                try
                {
                    // The server answers the application name with its current version string for
                    // that application.
                    newsocket.Send(ConvertSed_Head(Encryption_String(AlarmName,true)));               //发送应用名
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE009>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE009>：" + ClientErrorEX.Message);
                    break;
                }

                try
                {
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);                                                  //接收已存在版本号
                    Command = Decryption_String(ConvertRec_Head(RecData),true);
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE010>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE010>：" + ClientErrorEX.Message);
                    break;
                }

                // An empty or null reply ends the pass before any version comparison.
                if (Command == "" | Command == null)
                {
                    break;
                }

                NewVersion = Command;

                // Identical strings skip the update without parsing. Otherwise both are parsed as
                // numbers: server "3.4" against local "3.3" gives 0.1 and proceeds, while "3.2"
                // gives a negative difference and sends Shutdown.
                if (NewVersion == AlarmVersion)
                {
                    //不进入更新
                    try
                    {
                        newsocket.Send(ConvertSed_Head(Encryption_String("Shutdown", true)));
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowData("AlneraCloud<UPDATE011>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE011>：" + ClientErrorEX.Message);
                    }
                    break;
                }
                else if (Convert.ToDouble(NewVersion) - Convert.ToDouble(AlarmVersion) <= 0)
                {
                    //不进入更新
                    try
                    {
                        newsocket.Send(ConvertSed_Head(Encryption_String("Shutdown", true)));
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowData("AlneraCloud<UPDATE012>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE012>：" + ClientErrorEX.Message);
                    }
                    break;
                }

                //开始通讯接收数据
                ShowData("发现新版本[" + NewVersion + "]即将自动更新！");
                // Logged before the download so the log shows which version was being fetched,
                // even if the transfer later fails.
                SaveData("发现新版本[" + NewVersion + "]即将自动更新！");

                Thread.Sleep(200);
                //通知服务器端
                try
                {
                    // "NEW" asks the server to send the package size, followed by the data blocks.
                    newsocket.Send(ConvertSed_Head(Encryption_String("NEW",true)));
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE013>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE013>：" + ClientErrorEX.Message);
                    break;
                }

                //获取新文件长度
                try
                {
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);
                    Command = Decryption_String(ConvertRec_Head(RecData),true);
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE014>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE014>：" + ClientErrorEX.Message);
                    break;
                }

                if (Command == "" | Command == null)
                {
                    break;
                }

                // The size arrives as decimal text and sets both the block count and the exact
                // length of the in-memory package buffer.
                FileLength = Convert.ToInt32(Command);
                ShowFileLength = FileLength / 1024;
                ShowData("文件大小：[" + ShowFileLength.ToString() + "kb]    [" + FileLength.ToString() + "byte]");
                SaveData("文件大小：[" + ShowFileLength.ToString() + "kb]    [" + FileLength.ToString() + "byte]");

                //启动速度线程
                Thread ShowSpeed = new Thread(ShowFileSpeed);
                // As a background thread it cannot keep the process alive; every exit path from
                // the transfer also stops it with Abort.
                ShowSpeed.IsBackground = true;
                ShowSpeed.Start();

                // Reset so the first speed samples of this download start from zero rather than
                // from an earlier attempt.
                FileReceived = 0;

                //开始传输数据
                int x = FileLength / 1024;
                // Bytes in the final partial block; for FileLength 2500, x = 2 and y = 452.
                int y = FileLength % 1024;

                int st = 0;
                int ed = 0;
                int sz = 0;

                // The whole package is held in memory, sized to the declared length, and written
                // to disk only after the server's verdict.
                Byte[] NewAlarm = new Byte[FileLength];

                // Lets a failure inside the for loop also end the outer pass, because the inner
                // break leaves only the for loop.
                bool TransferError = false;

                // For FileLength 2500 the passes copy bytes 0–1023, 1024–2047 and 2048–2499 (sz
                // 452) from frames one to three. For FileLength 2048, the pass with i = 2 receives
                // a frame but copies zero bytes because st and ed are both 2048.
                for (int i = 0; i <= x; i++)
                {
                    st = i * 1024; ed = (i + 1) * 1024; if (i == x)//最后一次
                    {
                        ed = FileLength;
                    }

                    sz = ed - st;

                    //接收数据
                    try
                    {
                        ClearValueByte(ref RecData);
                        ReceiveByte(newsocket, RecData);
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowSpeed.Abort();
                        ShowData("AlneraCloud<UPDATE015>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE015>：" + ClientErrorEX.Message);
                        TransferError = true;
                        break;
                    }

                    //验证数据
                    try
                    {
                        // Each raw frame is echoed back unchanged so the server can compare it
                        // with what it sent; the server reports its overall result in a frame
                        // after the data.
                        newsocket.Send(RecData);
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowSpeed.Abort();
                        ShowData("AlneraCloud<UPDATE016>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE016>：" + ClientErrorEX.Message);
                        TransferError = true;
                        break;
                    }

                    //复制数据
                    Array.Copy(RecData, 0, NewAlarm, st, sz);
                    // Records the block index just stored, for ShowFileSpeed to sample.
                    FileReceived = i;
                }

                if (TransferError)
                {
                    break;
                }

                //最后数据计算
                if (y != 0)
                {
                    // When the length is not a multiple of 1024, one more frame is read and
                    // echoed, and its first y bytes are written again at offset x × 1024, the same
                    // range the last loop pass filled.
                    st = x * 1024; ed = FileLength; sz = ed - st;
                    
                    //接收数据
                    try
                    {
                        ClearValueByte(ref RecData);
                        ReceiveByte(newsocket, RecData);
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowSpeed.Abort();
                        ShowData("AlneraCloud<UPDATE017>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE017>：" + ClientErrorEX.Message);
                        break;
                    }

                    try
                    {
                        newsocket.Send(RecData);
                    }
                    catch (Exception ClientErrorEX)
                    {
                        ShowSpeed.Abort();
                        ShowData("AlneraCloud<UPDATE018>：" + ClientErrorEX.Message);
                        SaveData("AlneraCloud<UPDATE018>：" + ClientErrorEX.Message);
                        break;
                    }

                    Array.Copy(RecData, 0, NewAlarm, st, sz);
                }

                // Stops the progress thread before the list is tidied, so the two threads do not
                // edit the list at the same time.
                ShowSpeed.Abort();
                //移除最后一条
                this.Invoke(new Action(() =>
                {
                    // If the speed thread was stopped while its progress line was still the last
                    // item, that stale line is removed here before the final summary is added.
                    if (ListBoxItemCount == ListBox_update.Items.Count) ListBox_update.Items.RemoveAt(ListBoxItemCount - 1);
                }));

                //BILISTBOX滚动条到最后显示
                this.Invoke(new Action(() =>
                {
                    ListBox_update.TopIndex = ListBox_update.Items.Count - 1;
                }));

                //显示传输结果
                this.Invoke(new Action(() =>
                {
                    // The summary replaces the per-second progress line and uses the truncated
                    // kilobyte figure.
                    ListBox_update.Items.Add("传输已完成：" + ShowFileLength.ToString() + "kb");
                }));

                SaveData("传输已完成[" + FileLength.ToString() + "byte]");

                try
                {
                    //数据接收完成
                    ClearValueByte(ref RecData);
                    ReceiveByte(newsocket, RecData);
                    // This frame holds the server's verdict on the echoed blocks; only
                    // "CHECKISPASS" lets the package be written.
                    Command = Decryption_String(ConvertRec_Head(RecData),true);              //验证返回
                    ShowData(Command);
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE019>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE019>：" + ClientErrorEX.Message);
                    break;
                }

                try
                {
                    //关闭通讯
                    newsocket.Shutdown(SocketShutdown.Both);
                    ShowData("服务器的连接已断开！");
                }
                catch (Exception ClientErrorEX)
                {
                    ShowData("AlneraCloud<UPDATE020>：" + ClientErrorEX.Message);
                    SaveData("AlneraCloud<UPDATE020>：" + ClientErrorEX.Message);
                }
                // A short pause after the shutdown, before the verdict is acted on.
                Thread.Sleep(10);

                //对比数据是否准确
                if (Command != "CHECKISPASS")
                {
                    // Both paths leave through break, so a failed check ends the run instead of
                    // retrying.
                    ShowData("数据校验错误，请保持网络通畅后重试！");
                    SaveData("数据校验错误，请保持网络通畅后重试！");
                    break;
                }
                else
                {
                    // The window is restored here so the install progress is visible while msiexec
                    // runs.
                    if (Command == "CHECKISPASS") //传输正常执行
                    {
                        this.Invoke(new Action(() =>
                        {
                            this.WindowState = FormWindowState.Normal;
                        }));
                        
                        // SaveFileByte replaces any existing file at that path and reports success
                        // only if the file exists after writing.
                        if (SaveFileByte(alarm_setup, NewAlarm, FileLength))
                        {
                            ShowData("文件写入成功！");
                            SaveData("文件写入成功！");
                            Thread.Sleep(1000);


                            //重试时旧软件已卸载
                            if (Uninstalled || UninstallFile(AlarmPath, ProCode) == true)
                            {
                                // Remembering success matters because UninstallFile returns false
                                // once the executable is gone, which would otherwise make every
                                // retry fail at this step.
                                Uninstalled = true;
                                ShowData("软件卸载成功！");
                                SaveData("软件卸载成功！");
                                // Pause between uninstall and install so that msiexec can finish
                                // its work.
                                Thread.Sleep(5000);


                                // InstallFile reports success only when the executable reappears
                                // at AlarmPath; the File.Exists check below only decides whether
                                // the success message is shown.
                                if (InstallFile(AlarmPath, alarm_setup) == true)
                                {
                                    if (File.Exists(AlarmPath))
                                    {
                                        ShowData("软件安装成功！");
                                        SaveData("软件安装成功！");
                                    }
                                }
                                else
                                {
                                    SaveData("软件安装失败！");
                                    Thread.Sleep(5000);
                                    // While TryAg_update is at most 3, continue starts a full new
                                    // pass that reconnects, downloads again and, with Uninstalled
                                    // set, goes straight to installing; beyond that, control falls
                                    // through to cleanup and break.
                                    if (TryAg_update <= 3)
                                    {
                                        ShowData("软件安装失败！" );
                                        continue;
                                    }
                                }

                                (new FileInfo(msi_setup)).Delete();
                                // The package is removed after the install attempt, whether or not
                                // it succeeded.
                                if (File.Exists(alarm_setup)) (new FileInfo(alarm_setup)).Delete();
                                break;
                            }
                            else
                            {
                                (new FileInfo(msi_setup)).Delete();
                                if (File.Exists(alarm_setup)) (new FileInfo(alarm_setup)).Delete();
                                SaveData("软件卸载失败！");
                                Thread.Sleep(5000);
                                // Beyond three passes the run ends; otherwise the loop body
                                // finishes and a new pass reconnects and downloads the package
                                // again.
                                if (TryAg_update > 3) break;
                                ShowData("软件卸载失败！");
                            }

                        }
                        else
                        {
                            (new FileInfo(msi_setup)).Delete();
                            if (File.Exists(alarm_setup)) (new FileInfo(alarm_setup)).Delete();
                            SaveData("文件写入失败！");
                            Thread.Sleep(5000);
                            // Same retry rule as for uninstall failures: more than three passes
                            // ends the run, otherwise a new pass starts.
                            if (TryAg_update > 3) break;
                            ShowData("文件写入失败！");
                        }
                    }

                }
            } while (true);

            // Every break from the loop ends here, so the socket is shut down and the application
            // asked to exit on success and failure alike.
            try
            {
                //关闭通讯
                newsocket.Shutdown(SocketShutdown.Both);
                ShowData("服务器的连接已断开！");
            }
            catch (Exception ClientErrorEX)
            {
                ShowData("AlneraCloud<UPDATE000>：" + ClientErrorEX.Message);
                SaveData("AlneraCloud<UPDATE000>：" + ClientErrorEX.Message);
            }
            //系统关闭
            Application.Exit();
        }

        //显示数据传输速度
        private void ShowFileSpeed()
        {
            // Count after this thread's own progress line is added; it is used a second later to
            // remove exactly that line.
            int ItemCount = 0;
            int z = 0;
            int ReceivedSample = 0;
            int ReceivedSample1 = 0;
            int Speed = 0;
            
            // Waits one second first, so the first reading reflects about one second of transfer.
            Thread.Sleep(1000);
            do
            {
                // z alternates which sample is refreshed, so each second Speed is the gap between
                // the two latest one-second readings. Readings of 100, 150 and 190 give 50 and
                // then 40; on the first pass the other sample is still 0, so Speed equals the
                // count received.
                if (z == 0)
                {
                    ReceivedSample = FileReceived;
                    z = z + 1;
                }
                else
                {
                    ReceivedSample1 = FileReceived;
                    z = z - 1;
                }

                Speed = Math.Abs(ReceivedSample - ReceivedSample1);

                // Publishes the new item count in ListBoxItemCount so Client_Connect can detect a
                // progress line left behind by Abort.
                this.Invoke(new Action(() =>
                {
                    ListBox_update.Items.Add("传输已完成：[" + FileReceived.ToString() + "kb]    速度：[" + Speed.ToString() + "kb/s]");
                    ItemCount = ListBox_update.Items.Count;
                    ListBoxItemCount = ItemCount;
                }));

                //BILISTBOX滚动条到最后显示
                this.Invoke(new Action(() =>
                {
                    ListBox_update.TopIndex = ListBox_update.Items.Count - 1;
                }));

                Thread.Sleep(1000);

                //移除最后一条
                this.Invoke(new Action(() =>
                {
                    // Removing the line one second after adding it makes a single progress line
                    // appear to update in place; the loop ends only when Client_Connect aborts the
                    // thread.
                    ListBox_update.Items.RemoveAt(ItemCount - 1);
                }));

                //BILISTBOX滚动条到最后显示
                this.Invoke(new Action(() =>
                {
                    ListBox_update.TopIndex = ListBox_update.Items.Count - 1;
                }));
            } while (true);
        }
        
        //信息显示
        private void ShowData(String Value)
        {
            // Invoke runs the append on the UI thread and blocks the caller until it is done, so
            // calls from the worker threads appear in call order; a timestamp is appended and the
            // list scrolls to the newest entry.
            this.Invoke(new Action(() =>
            {
                ListBox_update.Items.Add(Value + "  " + DateTime.Now.ToString());
                ListBox_update.TopIndex = ListBox_update.Items.Count - 1;
            }));
            
        }

        //保存日志
        private void SaveData(String Value)
        {
            // Appends to a log file at a fixed path; any exception is swallowed, so logging never
            // interrupts the update.
            try
            {
                String PRODUCTsavedata = "C:/AlneraCloud.log";
                // A line break is added only when the file already exists, so the first entry
                // starts at the top and each later entry goes on its own line.
                if (File.Exists("C:/AlneraCloud.log"))
                {
                    //写日志
                    Value = "\r\n" + Value;
                }
                FileStream fs = new FileStream(PRODUCTsavedata, FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                Value = Value + "  " + DateTime.Now.ToString();
                sw.Write(Value);
                sw.Close();
                sw.Dispose();
                fs.Close();
                fs.Dispose();
            }
            catch
            {

            }
        }

        #region "检验许可证"
        //加载许可证
        private Boolean CheckLicense(String IDName, String IDPassword)
        {
            // Reads scrambled lines from the key file: a line that decodes to IDName, directly
            // followed by one that decodes to IDPassword, gives true. A missing file or a null
            // argument gives false, and more than 100 non-matching lines also give false.
            String[] LicenseData = new String[128];
            if (!File.Exists(@"C:\license.key"))
            {
                return false;
            }
            else
            {
                FileStream fs = new FileStream(@"C:\license.key", FileMode.Open);
                StreamReader sr = new StreamReader(fs);

                int z = 0;

                String ID = Decryption_String(sr.ReadLine(), true);

                if (ID != null)
                {
                    if (IDName == null | IDPassword == null)
                    {
                        return false;
                    }
                    else
                    {
                        while (true)
                        {
                            z = z + 1;
                            if (ID == IDName)
                            {
                                // After a name match with the wrong password, the loop continues
                                // and that password line is the next one compared against IDName.
                                ID = Decryption_String(sr.ReadLine(), true);
                                if (ID == IDPassword)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (z <= 100)
                                {
                                    ID = Decryption_String(sr.ReadLine(), true);
                                }
                                else
                                {
                                    fs.Close();
                                    sr.Close();
                                    return false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    fs.Close();
                    sr.Close();
                    return false;
                }

            }

        }
        #endregion

        #region;配置文件的加载与分离
        //加载文件
        private string[] Load_Config()
        {
            // Returns a fixed 64-slot array filled from config.ini in the startup folder; reading
            // stops at the first null, which is kept as the end marker, and a file longer than 64
            // lines is cut off.
            string[] FloadConfig = new string[64];
            FileStream fs = new FileStream((Application.StartupPath + @"\config.ini"), FileMode.Open);
            StreamReader sr = new StreamReader(fs);

            try
            {
                for (int i = 0; i < 64; i++)
                {
                    FloadConfig[i] = sr.ReadLine();
                    if (FloadConfig[i] == null) break;
                }
            }
            catch (Exception ex)
            {
                ShowData("Load_Config：" + ex.Message);
                SaveData("Load_Config：" + ex.Message);
            }

            sr.Close();
            return FloadConfig;
        }
        //字符串分离
        private void Split_String(string[] Value, string Head, ref string Tail)
        {

            // Tail is reset first so a missing key yields null; a later matching line overwrites
            // an earlier one, and "key=a=b" yields "a" because only the second split part is
            // taken.
            Tail = null;
            String[] Data = new String[2];
            for (int i = 0; i < Value.Length; i++)
            {
                if (Value[i] == null)
                {
                    break;
                }
                Data = Value[i].Split('=');
                if (Data[0] == Head)
                {
                    try
                    {
                        // A matching line without '=' splits into one part, so this throws
                        // IndexOutOfRangeException, which is logged while Tail keeps any earlier
                        // match.
                        Tail = Data[1];
                    }
                    catch (Exception ex)
                    {
                        ShowData("Split_String：" + ex.Message);
                        SaveData("Split_String：" + ex.Message);
                    }
                }
            }
        }
        #endregion

        #region "数据流转换"
        //清空数据
        private void ClearValueByte(ref byte[] Value)
        {
            // Zeroes the whole buffer in place; the ref is not needed for this, since the array
            // contents are changed, not the reference.
            Array.Clear(Value, 0, Value.Length);
        }

        //接收整块数据
        private void ReceiveByte(Socket Value_Socket, byte[] Value)
        {
            // Receive may return fewer bytes than requested, so the loop continues until the
            // buffer is full or Receive returns 0 because the peer closed; a timeout throws
            // instead, and the caller catches it.
            int ReceiveLength = 0;
            int ReceiveCount = -1;
            while (ReceiveLength < Value.Length && ReceiveCount != 0)
            {
                ReceiveCount = Value_Socket.Receive(Value, ReceiveLength, Value.Length - ReceiveLength, SocketFlags.None);
                ReceiveLength = ReceiveLength + ReceiveCount;
            }
        }

        //读取命令头
        private string ConvertRec_Head(byte[] Value)//代码接收与解码架构层
        {
            // The payload length is the sum of the four header bytes, each at most 255, so at most
            // 1020; header bytes 5,0,0,0 mean five bytes starting at offset 4, decoded as UTF-8.
            int SendData_CommandHead = Value[0] + Value[1] + Value[2] + Value[3];

            //命令头处理
            byte[] ConvertResult_CommandHead = new byte[SendData_CommandHead];
            Array.Copy(Value, 4, ConvertResult_CommandHead, 0, SendData_CommandHead);
            string ConvertResult_CommandHeadString = Encoding.UTF8.GetString(ConvertResult_CommandHead);

            return (ConvertResult_CommandHeadString);
        }

        //读取命令尾
        private string ConvertRec_Tail(byte[] Value)
        {
            // Mirror of ConvertRec_Head: the length is the sum of the last four bytes, and the
            // payload starts at offset 0.
            int SendData_CommandTail = Value[1020] + Value[1021] + Value[1022] + Value[1023];

            //命令尾处理
            byte[] ConvertResult_CommandTail = new byte[SendData_CommandTail];
            Array.Copy(Value, 0, ConvertResult_CommandTail, 0, SendData_CommandTail);
            string ConvertResult_CommandTailString = Encoding.UTF8.GetString(ConvertResult_CommandTail);

            return (ConvertResult_CommandTailString);
        }

        //插入命令头
        private byte[] ConvertSed_Head(string Value)//代码转换与数据存储架构层---命令头
        {
            // The payload goes at offset 4, and the length is split so the four header bytes add
            // up to it: up to 255 in the first byte, 600 as 255,255,90,0, and 800 as
            // 255,255,255,35.
            byte[] ConvertSed_Text = System.Text.Encoding.UTF8.GetBytes(Value);//命令转换
            byte[] ConvertSed_Result = new byte[1024];//发送数据
            Array.Copy(ConvertSed_Text, 0, ConvertSed_Result, 4, ConvertSed_Text.Length);//添加命令头

            //命令头插入
            if (ConvertSed_Text.Length > 1020)
            {
                ConvertSed_Result[0] = 255;
                ConvertSed_Result[1] = 255;
                ConvertSed_Result[2] = 255;
                ConvertSed_Result[3] = 255;
            }
            else if (ConvertSed_Text.Length <= 1020 & ConvertSed_Text.Length >= 766)
            {
                ConvertSed_Result[0] = 255;
                ConvertSed_Result[1] = 255;
                ConvertSed_Result[2] = 255;
                ConvertSed_Result[3] = (byte)(ConvertSed_Text.Length - 765);
            }
            else if (ConvertSed_Text.Length <= 765 & ConvertSed_Text.Length >= 511)
            {
                ConvertSed_Result[0] = 255;
                ConvertSed_Result[1] = 255;
                ConvertSed_Result[2] = (byte)(ConvertSed_Text.Length - 510);
            }
            else if (ConvertSed_Text.Length <= 255)
            {
                ConvertSed_Result[0] = (byte)(ConvertSed_Text.Length);
            }
            return (ConvertSed_Result);
        }

        //插入命令尾
        private byte[] ConvertSed_Tail(string Value)
        {
            // The same length encoding as ConvertSed_Head, but the payload starts at offset 0 and
            // the length bytes sit at offsets 1020–1023.
            byte[] ConvertSed_Text = System.Text.Encoding.UTF8.GetBytes(Value);//命令转换
            byte[] ConvertSed_Result = new byte[1024];//发送数据
            Array.Copy(ConvertSed_Text, 0, ConvertSed_Result, 0, ConvertSed_Text.Length);

            //命令尾
            if (ConvertSed_Text.Length > 1020)
            {
                ConvertSed_Result[1020] = 255;
                ConvertSed_Result[1021] = 255;
                ConvertSed_Result[1022] = 255;
                ConvertSed_Result[1023] = 255;
            }
            else if (ConvertSed_Text.Length <= 1020 & ConvertSed_Text.Length >= 766)
            {
                ConvertSed_Result[1020] = 255;
                ConvertSed_Result[1021] = 255;
                ConvertSed_Result[1022] = 255;
                ConvertSed_Result[1023] = (byte)(ConvertSed_Text.Length - 765);
            }
            else if (ConvertSed_Text.Length <= 765 & ConvertSed_Text.Length >= 511)
            {
                ConvertSed_Result[1020] = 255;
                ConvertSed_Result[1021] = 255;
                ConvertSed_Result[1022] = (byte)(ConvertSed_Text.Length - 510);
            }
            else if (ConvertSed_Text.Length <= 255)
            {
                ConvertSed_Result[1020] = (byte)(ConvertSed_Text.Length);
            }
            return (ConvertSed_Result);

        }

        //代码转换与数据存储架构层
        private string ConvertStr(string Value)
        {
            // Removes carriage returns, line feeds, NUL characters and spaces, so "a b\0\r\n"
            // becomes "ab"; a null input throws inside the try, is logged, and null is returned.
            try
            {
                Value = Value.Replace("\r", null);
                Value = Value.Replace("\n", null);
                Value = Value.Replace("\0", null);
                Value = Value.Replace(" ", null);
            }
            catch (Exception ex)
            {
                SaveData(ex.Message);
            }
            return (Value);
        }

        //获取随机数
        private int GetRandomNumber(int minValue, int maxValue)//生成从minValue到maxValue之间范围的一个随机数的方法
        {

            // Seeded with the current millisecond (0–999), so calls made within the same
            // millisecond return the same value; maxValue is exclusive, so GetRandomNumber(1, 254)
            // gives 1 to 253.
            var NewRand = new Random(DateTime.Now.Millisecond);

            return (NewRand.Next(minValue, maxValue));
        }

        //获得随机字母
        private string GetRandomLetter()
        {
            //生成0-61的随机数来随机挑选字母和数字 
            Random random = new Random(DateTime.Now.Millisecond);
            // random.Next(0, 61) yields an index from 0 to 60, and the single character at that
            // index is returned.
            string pChars = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            StringBuilder builder = new StringBuilder();

            int b = random.Next(0, 61);

            builder.Append(pChars[b]);

            return builder.ToString();

        }

        //加密函数
        private byte[] Code_Lock(byte[] Value)
        {
            // ASCII bytes become UTF-16LE pairs of (character, 0). Each high byte is replaced with
            // a random 1–253 and the whole array is reversed, so "id" becomes r2,'d',r1,'i'.
            byte[] CodeValue = System.Text.Encoding.Unicode.GetBytes(System.Text.Encoding.ASCII.GetString(Value));
            for (int i = 0; i < CodeValue.Length - 1; i = i + 2)
            {
                CodeValue[i + 1] = (byte)GetRandomNumber(1, 254);
            }
            ReverseData(ref CodeValue);

            return (CodeValue);
        }

        //解密函数
        private byte[] Code_UnLock(byte[] Value)
        {
            // Undoes Code_Lock: reversing restores the (character, random) pairs, and zeroing each
            // high byte gives plain UTF-16 again before the conversion back to ASCII.
            ReverseData(ref Value);
            for (int i = 0; i < Value.Length - 1; i = i + 2)
            {
                Value[i + 1] = 0;
            }

            return (System.Text.Encoding.ASCII.GetBytes(System.Text.Encoding.Unicode.GetString(Value)));
        }

        //加密函数
        private string Encryption_String(string Value, bool LongLock)
        {           
            // Output has one UTF-16 character per input character; characters outside ASCII turn
            // into '?' during the first conversion and cannot be recovered.
            return(System.Text.Encoding.Unicode.GetString(Code_Lock(System.Text.Encoding.ASCII.GetBytes(Value))));
        }

        //解密函数
        private string Decryption_String(string Value, bool LongLock)
        {
            // Re-encodes the scrambled text as UTF-16 bytes and hands them to Code_UnLock, which
            // restores the original ASCII bytes.
            return (System.Text.Encoding.ASCII.GetString(Code_UnLock(System.Text.Encoding.Unicode.GetBytes(Value))));
        }

        //数组逆序
        private void ReverseData(ref byte[] Value)
        {
            Array.Reverse(Value);
        }

        //数组正序
        private void SortData(ref byte[] Value)
        {
            // Sorts bytes in ascending order, which does not undo ReverseData.
            Array.Sort(Value);
        }
        #endregion

        #region "文件读写操作"
        //读取数据
        private bool ReadFileByte(string FilePath, ref byte[] Value, ref int ValueLength)
        {
            // Uses a single Read of at most Value.Length bytes; ValueLength receives the count
            // actually read, so the caller's buffer must be large enough for the whole file.
            if (!File.Exists(FilePath))
            {
                return false;
            }
            else
            {
                FileStream MyFile = new FileStream(FilePath, FileMode.Open, FileAccess.Read);

                ValueLength = MyFile.Read(Value, 0, Value.Length);

                MyFile.Close();
                return true;
            }

        }

        //存储数据
        private bool SaveFileByte(string FilePath, byte[] Value, int ValueLength)
        {
            // Deletes any existing file and then creates it fresh, writing only the first
            // ValueLength bytes; the return value reports only whether the file exists afterwards.
            if (File.Exists(FilePath))
            {
                (new FileInfo(FilePath)).Delete();
            }
            
            FileStream MyFile = new FileStream(FilePath, FileMode.Create);

            MyFile.Write(Value, 0, ValueLength);

            MyFile.Close();
            
            if (File.Exists(FilePath))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        //存储文本流
        private bool SaveDataByte(string FilePath, byte[] Value, int ValueLength)
        {
            // Because the file is deleted first, OpenOrCreate behaves like Create here.
            if (File.Exists(FilePath))
            {
                (new FileInfo(FilePath)).Delete();
            }

            FileStream MyFile = new FileStream(FilePath, FileMode.OpenOrCreate);

            MyFile.Write(Value, 0, ValueLength);

            MyFile.Close();
            if (File.Exists(FilePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        //写入多行数据
            private bool SaveDataMultipleLine(string FilePath, string[] Value, int ValueLength, bool CodeSwitch)
        {
            // Opening with OpenOrCreate and closing right away makes sure the file exists before
            // the append.
            FileStream MyFile0 = new FileStream(FilePath, FileMode.OpenOrCreate);
            MyFile0.Close();

            FileStream MyFile = new FileStream(FilePath, FileMode.Append);
            StreamWriter MyFileWriter = new StreamWriter(MyFile);

            // ValueLength is the index of the last line to write and is capped at the last array
            // index; a value of 2 writes Value[0] through Value[2].
            if (ValueLength >= Value.Length)
            {
                ValueLength = Value.Length - 1;
            }
            for (int i = 0; i <= ValueLength; i++)
            {
                if (CodeSwitch)
                {
                    // Scrambling replaces the entries in the caller's array, so the caller sees
                    // the encrypted strings after the call.
                    Value[i] = Encryption_String(Value[i], true);
                }
                MyFileWriter.WriteLine(Value[i]);
            }

            MyFileWriter.Close();
            MyFile.Close();

            if (File.Exists(FilePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //写入一行数据
        private bool SaveDataSingleLine(string FilePath, string Value,bool CodeSwitch)
        {
            // Appends one line, scrambled first when CodeSwitch is set, to a file that is created
            // if needed.
            FileStream MyFile0 = new FileStream(FilePath, FileMode.OpenOrCreate);
            MyFile0.Close();

            FileStream MyFile = new FileStream(FilePath, FileMode.Append);
            StreamWriter MyFileWriter = new StreamWriter(MyFile);
            if (CodeSwitch)
            {
                    Value = Encryption_String(Value, true);
            }
            MyFileWriter.WriteLine(Value);

            MyFileWriter.Close();
            MyFile.Close();
            if (File.Exists(FilePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //读取多行数据
        private bool ReadDataMultipleLine(string FilePath, ref string[] Value, ref int ValueLength, bool CodeSwitch)
        {
            // Reading stops at the end of the file or at the first empty line. ValueLength is set
            // to the last filled index, the same convention SaveDataMultipleLine uses, so both an
            // empty file and a one-line file give 0. Value must have room for every line.
            if (!File.Exists(FilePath))
            {
                return false;
            }

            FileStream MyFile = new FileStream(FilePath, FileMode.Open);
            StreamReader MyFileReader = new StreamReader(MyFile);

            int x = 0;
            String MyFileReaderString = null;

            do
            {
                MyFileReaderString = MyFileReader.ReadLine();

                if (MyFileReaderString == null | MyFileReaderString == "")
                {
                    break;
                }
                else
                {
                    if (CodeSwitch)
                    {
                        MyFileReaderString = Decryption_String(MyFileReaderString, true);
                    }
                    Value[x] = MyFileReaderString;
                    x = x + 1;
                }
            } while (true);

            if (x == 0)
            {
                ValueLength = x;
            }
            else
            {
                ValueLength = x - 1;
            }

            MyFileReader.Close();
            MyFile.Close();

            return true;

        }

        //查询数据下的一行
        private bool ReadDataLineWithCondition(string FilePath, ref string Value, string Condition, bool CodeSwitch)
        {
            // Returns the raw line following the first line that matches Condition, decrypted
            // first when CodeSwitch is set; that following line is not decrypted, and when nothing
            // matches, Value is left unchanged while true is still returned.
            if (!File.Exists(FilePath))
            {
                return false;
            }

            FileStream MyFile = new FileStream(FilePath, FileMode.Open);
            StreamReader MyFileReader = new StreamReader(MyFile);
            String MyFileReaderString = null;

            do
            {
                MyFileReaderString = MyFileReader.ReadLine();
                if (MyFileReaderString == null | MyFileReaderString == "")
                {
                    break;
                }
                else
                {
                    if (CodeSwitch)
                    {
                        MyFileReaderString = Decryption_String(MyFileReaderString, true);
                    }

                    if (MyFileReaderString == Condition)
                    {
                        Value = MyFileReader.ReadLine();
                        break;
                    }
                }
            } while (true);

            MyFileReader.Close();
            MyFile.Close();

            return true;

        }
        #endregion

        #region"软件安装与卸载"
        //文件卸载
        private bool UninstallFile(string SoftFilePath, string ProCode)
        {
            // Returns false at once when the executable is already absent. Otherwise it runs
            // msiexec /x with the product code, and success means the executable has disappeared.
            int FileRework = 0;
            if (!File.Exists(SoftFilePath))
            {
                return false;
            }
            else
            {
                do
                {
                    // Passes with FileRework 0 to 3 each launch msiexec, so there are up to four
                    // launches; the next pass raises the counter to 5, and the pass after that
                    // returns false.
                    if (FileRework <= 3)
                    {
                        FileRework = FileRework + 1;

                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = "msiexec.exe",
                                Arguments = "/x \"" + (ProCode ?? "").Replace("\"", "") + "\" /passive",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            },

                        }; process.Start();

                        // Close releases the process handle without waiting for msiexec to exit;
                        // the short sleep and the file check act as the completion test, and the
                        // 10-second wait gives a slow uninstall time before the next launch.
                        Thread.Sleep(200);
                        process.Close();

                        if (!File.Exists(SoftFilePath))
                        {
                            return true;
                        }
                        else
                        {
                            Thread.Sleep(10000);
                        }
                    }
                    else
                    {
                        if (FileRework > 4)
                        {
                            return false;
                        }
                        FileRework = FileRework + 1;
                    }
                }
                while (true);
            }
        }

        //文件安装
        private bool InstallFile(string SoftFilePath, string SetupFilePath)
        {
            // Works only when the executable is absent and the package file exists; otherwise it
            // returns false without launching anything.
            int FileRework = 0;
            if (!File.Exists(SoftFilePath))
            {
                if (File.Exists(SetupFilePath))
                {
                    do//循环多次执行
                    {
                        var process = new Process
                        {
                            StartInfo =
                            {
                                FileName = "msiexec.exe",
                                Arguments = "/i \"" + SetupFilePath.Replace("\"", "") + "\" /passive",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            },

                        }; process.Start();

                        Thread.Sleep(200);
                        process.Close();

                        // Success needs the executable present and FileRework at least 3, so at
                        // least four launches happen. Passes run with FileRework 0 to 6, giving at
                        // most seven launches before the break.
                        if (File.Exists(SoftFilePath) && FileRework >= 3)
                        {
                            return true;
                        }
                        else
                        {
                            Thread.Sleep(10000);
                        }

                        if (FileRework > 5)
                        {
                            break;
                        }
                        FileRework = FileRework + 1;
                    }
                    while (true);
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
