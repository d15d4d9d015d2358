using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using braratroVideoServer.Properties;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.DirectShow;
using Brarovo.VideoUtils.Protocol;
using log4net;
using Brarovo.beldaVia.AgentC;
using Brarovo.beldaVia.Notification;
using Brarovo.beldaVia.VideoStorage;
using Timer = System.Timers.Timer;

namespace Brarovo.beldaVia
{
    /// <summary>
    /// Owns one camera driver. Every command is queued and executed on a single STA worker thread.
    /// A one-minute timer posts DriverTimer commands that watch the camera and rotate files.
    /// </summary>
    internal class VideoDriver : MarshalByRefObject, IVideoDriver
    {
        public event Brarovo.VideoUtils.ErrorEventHandler ErrorEvent;

        /// <summary> Thread для обработки поступающих комманд </summary>
        private Thread thread;
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoDriver));

        /// <summary> Время, когда был корректно завершен обработчик таймер </summary>
        public DateTime LastProcessedTimer { get; private set; }

        /// <summary> Guid устройства </summary>
        private readonly string id;

        /// <summary> Guid устройства </summary>
        public string Id
        {
            get { return this.id; }
        }

        public Guid GetId()
        {
            return new Guid(this.id);
        }

        /// <summary> Настройки устройства </summary>
        private DeviceSettings cameraSettings;

        /// <summary>  Обработчик видеокамеры </summary>
        private ICameraDriver driver;

        /// <summary> Счетчик для таймера </summary>
        private int timerCount = 0;

        /// <summary> Таймер для проверки корректной работы камеры </summary>
        private Timer timer;

        /// <summary> Имя камеры, для которой запущен поток. </summary>
        private string cameraName;

        /// <summary> Счетчик ошибок </summary>
        private int errorCounter;

        /// <summary> Таймаут не сообщения об ошибке, когда нет связи с камерой </summary>
        private const int errorMaxNoTimeout = 3;

        /// <summary>
        /// Таймаут перед передачей ошибок дальше. Связь с камерой может появиться сама или перезагрузиться камера.
        /// Мин таймаут 1 тик = 1 минута, мах таймаут postponeTimeoutMax. Таймаут инкрементится при потере связи с камерой.
        /// </summary>
        private int postponeTimeout;

        /// <summary> Кол-во минут отсутствия связи с камерой до передачи ошибки дальше чтобы перезагрузить камеру и подождать ее рестарт </summary>
        private const int postponeTimeoutMax = 15;

        /// <summary> Утилиты камеры, передаются по ссылке в IPCameraFactory </summary>
        private ICameraUtils cameraUtils;

        /// <summary>  Время перезагрузки камеры все потоки </summary>
        private DateTime? lastRebootCamera = null;

        /// <summary> Количество неудачных попыток подключиться  </summary>
        private uint try2LogCount = 0;

        /// <summary> Через какое количество неудачных попыток подключения повышать приоритет диагностической информации и писать ее в лог </summary>
        private const uint try2LogCountMax = 30;

        private readonly Queue<DriverCommand> commands = new Queue<DriverCommand>();

        private readonly ManualResetEvent commandEvent = new ManualResetEvent(false);
        private readonly TimeSpan maxStartTime = TimeSpan.FromMinutes(1);

        private int changeFileCounter = 30; // Каждые 30 минут переходим на новый файл

        public VideoDriver(string id)
        {
            // Stored in lower case. CameraNewFileEvent passes it upper-cased to Storage.
            this.id = id.ToLower();
        }

        public DeviceSettings GetSettings()
        {
            return this.cameraSettings;
        }

        /// <summary> Признак, что драйвер остановлен </summary>
        public bool DriverStopped { get; private set; }

        /// <summary>Останавливаем драйвер устройства</summary>
        public void Stop()
        {
            // Stop goes through the queue so the worker thread tears the driver down itself. When
            // no thread exists, ProcessCommand stops inline.
            this.ProcessCommand(new DriverCommand(DriverCommandType.StopDriver, null));

            // Дождаемся завершения потока
            if (this.thread != null)
            {
                // Если за 10 секунд поток не завершился, то убиваем его
                if (!this.thread.Join(10000))
                {
                    Log.Error("Failed to stop videoDriver thread: " + this.cameraName);
                    this.thread.Abort();
                }

                // Clearing thread lets the next StartDriver create a new worker.
                this.thread = null;
            }

            this.StopTimer();

            this.DriverStopped = true;
            Log.Info("VideoDriver thread stopped");
        }

        private void StopTimer()
        {
            // Останавливаем таймер
            if (this.timer != null)
            {
                this.timer.Stop();
            }

            this.timer = null;
        }

        /// <summary>Устанавливаем настройки устройства</summary>
        /// <param name="configs"></param>
        public void Setup(DeviceSettings configs)
        {
            this.cameraSettings = configs;
        }

        /// <summary>
        /// Запускаем драйвер
        /// </summary>
        public void Start()
        {
            // A fresh start begins with errorCounter 0, so the first failures restart the driver
            // rather than postponing.
            this.errorCounter = 0;
            this.ProcessCommand(new DriverCommand(DriverCommandType.StartDriver, this.cameraSettings));
        }

        /// <summary>
        /// Меняем файл
        /// </summary>
        public void ChangeFile()
        {
            this.ProcessCommand(new DriverCommand(DriverCommandType.ChangeFile, null));
        }

        /// <summary>
        /// Получаем длительность записи видеофайла
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Длительность записи</returns>
        public long GetEncodingTime(string fileName)
        {
            // A result of zero or less means the driver could not tell the duration, and
            // DirectShow is tried instead.
            double time = driver.GetEncodingTime(fileName);
            if (time > 0)
            {
                // Длительность записи была определена из выходного файла
                return (long) time;
            }

            // Если длительность записи не удалось определить из выходного файла, используем DirectShow
            return (long) IPCameraUtils.GetDurationDirectShow(fileName);
        }

        /// <summary>Обработчик команд</summary>
        /// <param name="command"></param>
        public void ProcessCommand(DriverCommand command)
        {
            // Для реализации паттерна MTA-Wrapper все команды запаковываем в Queue,
            // а потом пускам для далнейшей обработки в STA-поток
            lock (this.commands)
            {
                if (command.Type != DriverCommandType.DriverTimer) // Чтобы сокращать размер лога
                    Log.Info("ProcessCommand: " + command + ", thread=" + (thread != null ? thread.Name : "null"));
                // Only StartDriver creates the worker. StopDriver on a stopped driver cleans up
                // inline, and any other command throws. While a thread exists, every command,
                // including StartDriver, is simply queued.
                if (thread == null)
                {
                    // The queue is cleared on start so commands left from a previous run are not
                    // replayed.
                    if (command.Type == DriverCommandType.StartDriver)
                    {
                        // При запуске драйвера очищаем Queue от некорректных комманд
                        this.commands.Clear();

                        this.cameraSettings = command.Parametr as DeviceSettings;

                        // Создаем поток для обработки команд
                        thread = new Thread(this.WorkerThread);

                        // Все COM-ы должны запускаться в STA-потоках
                        thread.SetApartmentState(ApartmentState.STA);
                        
                        if (command.Parametr is IPCameraSettings)
                        {
                            var settings = command.Parametr as IPCameraSettings;
                            thread.Name = settings.DriverName + ": " + settings.CameraIP;
                            this.cameraName = settings.CameraIP;
                        }
                        else if (command.Parametr is VideoDriverSettings)
                        {
                            var settings = command.Parametr as VideoDriverSettings;
                            // The thread name is cut to 25 chars, while cameraName keeps the full
                            // path.
                            thread.Name = "Analog: " + (settings.DevicePath.Length < 25 ? settings.DevicePath : settings.DevicePath.Substring(0, 25));
                            this.cameraName = settings.DevicePath;
                        }
                        // Стартуем обработчик команд
                        this.thread.Start();
                    }
                    // Драйвер в состоянии остановлен, ему можно отправить команду остановить драйвер
                    else if (command.Type == DriverCommandType.StopDriver)
                    {
                        // Runs on the caller's thread under the commands lock. isFinal is false,
                        // so try2LogCount is kept.
                        this.ProcessStopDriver(false);
                        return;
                    }
                    else
                    {
                        throw new Exception(Resources.VideoDriver_ProcessCommandTheDriverIsNotRunning + command);
                    }
                }

                // Кладем команду в очередь
                this.commands.Enqueue(command);
                // Вызываем обработку команд
                this.commandEvent.Set();
            }
        }

        /// <summary>
        /// Раз в минуту дергаем этот обработчик для проверки состояния видеокамеры
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer thread only enqueues, so all camera work stays on the worker thread. A
                // throw here, for example when the driver is not running, is only logged.
                this.ProcessCommand(new DriverCommand(DriverCommandType.DriverTimer, null));
            }
            catch (Exception ex)
            {
                Log.Error("Failed in timer_Elapsed", ex);
            }
        }

        /// <summary>
        /// Reboots only if the camera type supports it, no reboot happened in the last
        /// postponeTimeoutMax minutes, and the ping did not report the camera unreachable. An
        /// undetermined ping result (null) does not block the reboot.
        /// </summary>
        private void DoCameraRebootIfCan()
        {
            var cameraSettings = this.cameraSettings as IPCameraSettings;
            if (cameraSettings != null && IPCameraFactory.CanRestart(cameraSettings))
            {
                bool doRestart = true;

                // Проверяем, что перезагрузка не выполнялась в течение последних postponeTimeoutMax минут
                var logLevel = this.try2LogCount % VideoDriver.try2LogCountMax == 0 ? ConnectionHelper.LogLevel.Error : ConnectionHelper.LogLevel.None;
                if (this.lastRebootCamera != null)
                {
                    if ((DateTime.Now - this.lastRebootCamera.Value).TotalMinutes < postponeTimeoutMax)
                    {
                        if (logLevel == ConnectionHelper.LogLevel.Error)
                            Log.Info("Skip reboot, lastRebootCamera: " + this.lastRebootCamera);
                        else
                            Log.Debug("Skip reboot, lastRebootCamera: " + this.lastRebootCamera);

                        doRestart = false;
                    }
                }

                // Если была потеря связи с камерой, то проверяем ее коннект
                // Если есть связь, то перезагружаем, что бы разбудить камеру ребутом
                // Если есть потеря связи, то будем ждать появления связи.
                bool? isConnected = ConnectionHelper.IsConnected(cameraSettings, logLevel);
                if (isConnected.HasValue)
                {
                    // Если статус коннекта определился успешно и связи нет, то камеру не перезагружаем
                    if (isConnected.Value == false)
                    {
                        doRestart = false;
                        if (logLevel == ConnectionHelper.LogLevel.Error)
                            Log.Info("Skip reboot: no ping");
                        else
                            Log.Debug("Skip reboot: no ping");
                    }
                }

                if (doRestart)
                {
                    // The time is stamped before DoRestart, so a restart that throws still starts
                    // the 15-minute window.
                    this.lastRebootCamera = DateTime.Now;
                    string restartResult = IPCameraFactory.DoRestart(cameraSettings, ref this.cameraUtils);
                    Log.Info("Result: " + restartResult);

                    var message = new StringBuilder("Restart: ");
                    message.AppendLine(cameraSettings.CameraIP);
                    message.Append(restartResult);
                    VideoNotificationHelper.SendAdminMessageByEMail(this.GetId(), message.ToString(), "!Restart ");

                    // После рестарта камеры синхронизируем время, он же сбрасывается
                    this.DoSynchronizeTime();
                }
            }
        }

        private void DoSynchronizeTime()
        {
            try
            {
                // Skipped unless an accuracy is configured and the IP camera supports time sync.
                if (Config.Instance.SynchronizeAccuracyTime.HasValue && this.cameraSettings is IPCameraSettings && IPCameraFactory.CanSynchronizeTime((IPCameraSettings)this.cameraSettings))
                {
                    IPCameraFactory.DoSynchronizeTime((IPCameraSettings) this.cameraSettings, Config.Instance.SynchronizeAccuracyTime.Value, ref this.cameraUtils);
                }
            }
            catch (WebException)
            {
                // A WebException goes to the worker's WebException handler, which counts it and
                // restarts the driver. Other failures are only logged.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to synchronize time", ex);
            }
        }

        /// <summary>
        /// Создать обработчик видеокамеры.
        /// </summary>
        private ICameraDriver CreateDriver(DeviceSettings settings)
        {
            if (settings is IPCameraSettings)
            {
                var ipSettings = settings as IPCameraSettings;
                ipSettings.Upgrade();

                this.driver = IPCameraFactory.Create(ipSettings);
                Log.Info("Created camera: " + this.driver.GetType().FullName);
                ((IIPCamera)this.driver).Init(ipSettings);
            }
            else if (settings is VideoDriverSettings)
            {
                var vdsettings = settings as VideoDriverSettings;
                if (vdsettings.UseDirectShowToCapture)
                {
                    var directShowDevice = new DirectShowCaptureDevice();
                    this.driver = directShowDevice;
                    directShowDevice.Init(vdsettings);
                }
                else
                {
                    var wmeDevice = new WMEDevice();
                    driver = wmeDevice;
                    wmeDevice.Init(vdsettings);
                }
            }
            // CloseDriver removes exactly these handlers. Each CreateDriver must be paired with
            // CloseDriver, or events are delivered twice.
            driver.ErrorEvent += CameraErrorEvent;
	        driver.NewFileEvent += CameraNewFileEvent;

            return this.driver;
        }

        /// <summary>Закрываем устройства</summary>
        /// <param name="hideException">Скрывать или передавать дальше исключения</param>
        private void CloseDriver(bool hideException)
        {
            Log.Debug("CloseDriver entered");
            // реализуем этот кусок с помощью finally, что бы в случае эксепшена драйвер всё равно был сброшен.
            try
            {
                if (this.driver != null)
                {
					// Handlers are removed first, so errors raised while stopping and closing do
					// not reach CameraErrorEvent and queue restarts during teardown.
					this.driver.NewFileEvent -= CameraNewFileEvent;
					this.driver.ErrorEvent -= CameraErrorEvent;

                    // Закрываем устройство видеозахвата: отнимает много времени
                    this.driver.StopSaveFile();

                    // Закрываем текущий файл
                    Storage.Instance.CloseCurrentFile(this.id, this);

                    // После закрытия видеофайла закрываем драйвер
                    this.driver.Close();
                }
            }
            catch (Exception ex)
            {
                if (hideException)
                {
                    Log.Error("Failed to stop device " + this.id + ", error: " + ex.Message, ex);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // driver is cleared even when the exception is rethrown. The worker's handler then
                // sees driver == null and does not queue a restart.
                this.driver = null;
            }
        }

        private void InitWatchDogTimer()
        {
            // File rotation counts ticks from the moment the timer is created.
            this.timerCount = 0;
            
            // В этом обработчике будем следить и, если необходимо, перезагружать камеру,
            // а так же переходить на другой файл.
            this.timer = new Timer();
            this.timer.Interval = 60 * 1000; // Раз в минуту
            this.timer.Elapsed += this.TimerElapsed;

            this.timer.Start();

            // Refreshed here so IsDriverWorked does not report a deadlock right after a start.
            this.LastProcessedTimer = DateTime.Now;
        }

		/// <summary>Проверим нужно ли удалять папку tmp</summary>
		private void CheckNeadDeleteTmpDir(ICameraDriver cameraDriver)
        {
            OperatingSystem os = Environment.OSVersion;
            // DeleteTmpDir is tri-state. false disables deletion and true forces it. null means
            // auto: deletion is enabled for DLink2121 on Windows NT 6.x and then saved as true.
            if (Config.Instance.DeleteTmpDir == false)
            {
                Log.Info("DeleteTmpDir = false");
                return;
            }

            // Папка для удаления уже назначена
            Storage storage = Storage.Instance;
            if (storage.DirToDelete != null)
            {
                return;
            }

            if (Config.Instance.DeleteTmpDir == true || (this.driver is DLink2121 && os.Platform == PlatformID.Win32NT && os.Version.Major == 6))
            {
                if (Config.Instance.DeleteTmpDir == null)
                {
                    Config.Instance.DeleteTmpDir = true;
                    Config.Save();
                }

                storage.DirToDelete = Path.GetTempPath();
                Log.Info("Set DirToDelete=" + storage.DirToDelete);
            }
        }

        /// <summary>
        /// Обработчик команд
        /// </summary>
        private void WorkerThread()
        {
            // The thread ends only through StopDriver. Commands queued while a drain is running,
            // including by handlers on this thread (the lock is reentrant), are processed in the
            // same drain.
            while (true)
            {
                // Ждем прихода новых команд
                this.commandEvent.WaitOne();

                // Holding the lock for the whole drain blocks the timer and other ProcessCommand
                // callers until the queue is empty.
                lock (this.commands)
                {
                    while (this.commands.Count > 0)
                    {
                        // Обрабатываем команды пока они не закончатся
                        var command = this.commands.Dequeue();

                        try
                        {
                            // Второстепенные команды не выводим в лог на ERROR уровень, чтобы сообщения про потерю связи или доступности диска было заметно
                            if (command.Type != DriverCommandType.DriverTimer) // Чтобы сокращать размер лога
                                if (this.try2LogCount % VideoDriver.try2LogCountMax == 0)
                                    Log.InfoFormat("Process command: {0}, for driver: {1}", command.Type, this.id);
                                else
                                    Log.DebugFormat("Process command: {0}, for driver: {1}", command.Type, this.id);

                            switch (command.Type) 
                            {
                                default:
                                    Log.ErrorFormat("Unknown command");
                                    break;

                                // Команда запуска драйвера камеры
                                case DriverCommandType.StartDriver:
                                    this.CallInChangeFileLock(() => this.ProcessStartDriver(command));
                                    break;

                                // Команда остановки драйвера
                                case DriverCommandType.StopDriver:
                                    this.ProcessStopDriver(true);
                                    return;

                                // Переход на новый файл
                                case DriverCommandType.ChangeFile:
                                    this.CallInChangeFileLock(this.ProcessChangeFile);
                                    break;

                                // Выдержка после потери связи, пока восстановится ее само, либо отключается камера, что бы не злить камеру перезагрузкой.
                                case DriverCommandType.WaitForRestartDriver:
                                    if (this.timer != null)
                                    {
                                        this.timer.Stop();
                                    }
                                    // postponeTimeout = min(|errorCounter - 3|, 15). For example,
                                    // errorCounter 5 gives 2 ticks, and 20 gives 15.
                                    postponeTimeout = Math.Min(Math.Abs(errorCounter - errorMaxNoTimeout), postponeTimeoutMax);
                                    this.timerCount = 0;

                                    // Запускаем timer
                                    this.StartWatchTimer();
                                    break;

                                // Команда перезапуска драйвера
                                case DriverCommandType.RestartDriver:
                                    if (this.cameraSettings is IPCameraSettings)
                                    {
                                        (this.cameraSettings as IPCameraSettings).Upgrade();
                                        // try2LogCount grows with each reconnect attempt, which
                                        // decides when the logs switch to Error level.
                                        if (!this.IsConnected(try2LogCount++ % try2LogCountMax == 0 ? ConnectionHelper.LogLevel.Error : ConnectionHelper.LogLevel.None))
                                        {
                                            // While the camera is unreachable, the restart is
                                            // skipped and the timer resumes, so the next ticks
                                            // retry.
                                            this.StartWatchTimer();

                                            break;
                                        }
                                    }

                                    // ProcessStopDriver clears the queue, so commands queued
                                    // before this restart are dropped.
                                    this.ProcessStopDriver(false);

                                    this.CallInChangeFileLock(Storage.Instance.Cleanup);

                                    this.driver = this.CreateDriver(this.cameraSettings);

                                    var cfg = VideoStorageConfig.Instance.GetDeviceInfo(this.id);
                                    // Стартуем драйвер
                                    driver.StartSaveFile(cfg.StoragePath, null);
                                    this.timerCount = 0;

                                    // Запускаем timer
                                    this.StartWatchTimer();
                                    break;
                                case DriverCommandType.DriverTimer:
                                    ProcessDriverTimer();
                                    break;
                            }
                            continue;
                        }
                        catch (FailedToCreateSaveDirectoryException ex)
                        {
                            Log.ErrorFormat("Driver {0}, catch FailedToCreateSaveDirectoryException: {1}", this.id, ex.Message);

                            VideoNotificationHelper.SendCameraError(this.GetId(), Resources.VideoDriver_WorkerThreadPathIsNotAvailable + ex.Message, false);

                            if (this.ErrorEvent != null)
                            {
                                this.ErrorEvent(new Guid(this.cameraSettings.Id), new ErrorArg(ex.Message, ErrorArg.ErrorActionEnum.Stop));
                            }

                            // The stop is queued rather than run here, so this same drain executes
                            // it next.
                            this.ProcessCommand(new DriverCommand(DriverCommandType.StopDriver, null));
                            continue;
                        }
                        catch (WebException e)
                        {
                            // Only HTTP 401 is fatal. Every other WebException leads to a restart
                            // or a wait.
                            var isFatal = e.Response is HttpWebResponse && (e.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized;
                            this.errorCounter++;
                            // Once errorCounter exceeds errorMaxNoTimeout (from the 4th error), a
                            // restart becomes a postponed wait.
                            bool noJustRestart = this.errorCounter > VideoDriver.errorMaxNoTimeout;

                            Log.ErrorFormat("Driver {0}, catch web exception: {1}, is fatal: {2}, error counter: {3}", this.id, e.Message, isFatal, errorCounter);

                            if (this.ErrorEvent != null)
                            {
                                // замыкаем камеру, для которой это событие
                                this.ErrorEvent(new Guid(this.cameraSettings.Id), new ErrorArg(e.Message, isFatal ? ErrorArg.ErrorActionEnum.Stop : ErrorArg.ErrorActionEnum.Nothing));
                            }

                            if (isFatal)
                            {
                                // Не пытаемся перезапустить драйвер, если пришла критическая ошибка
                                this.ProcessCommand(new DriverCommand(DriverCommandType.StopDriver, null));
                            }
                            else if (noJustRestart)
                            {
                                // На битых драйвер нет смысла донастравиват - отдаем проблему наверх
                                this.ProcessCommand(new DriverCommand(DriverCommandType.WaitForRestartDriver, null));
                            }
                            else
                            {
                                // Перезапускаем драйвер
                                this.ProcessCommand(new DriverCommand(DriverCommandType.RestartDriver, null));
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorFormat("Driver {0}, catch exception: {1}", this.id, ex.Message);
                            Log.Error("Exception", ex);

                            this.errorCounter++;
                            bool noJustRestart = this.errorCounter > VideoDriver.errorMaxNoTimeout;
                            Log.Error("Error counter: " + this.errorCounter);

                            // Не отправляем нотификаицю, если исключение InvalidCastException, т.к. она означает
                            // что не найден VideoDeviceDriver, никакая перезагрузка/рестарт драйвера не поможет.
                            if (noJustRestart || !(ex is InvalidCastException))
                            {
                                VideoNotificationHelper.SendCameraError(this.GetId(), Resources.VideoDriver_WorkerThreadException + ex, false);
                            }

                            if (this.ErrorEvent != null)
                            {
                                Log.Debug("Calling ErrorEvent");
                                this.ErrorEvent(new Guid(this.cameraSettings.Id), new ErrorArg(ex.Message, noJustRestart ? ErrorArg.ErrorActionEnum.Stop : ErrorArg.ErrorActionEnum.Nothing));
                            }

                            if (this.driver == null || this.DriverStopped)
                            {
                                // Если драйвер граббера не создался или графф уже остановлен, не рестартуем драйвер
                            }
                            else if (noJustRestart)
                            {
                                // На битых драйвер нет смысла донастравиват - отдаем проблему наверх
                                this.ProcessCommand(new DriverCommand(DriverCommandType.WaitForRestartDriver, null));
                            }
                            else
                            {
                                // Перезапускаем драйвер
                                this.ProcessCommand(new DriverCommand(DriverCommandType.RestartDriver, null));
                            }
                            continue;
                        }
                        finally
                        {
                            // Resetting here does not lose a signal, because producers enqueue and
                            // Set only under the same lock, and the while loop drains what
                            // remains. CommandEvent is signalled even on failure, so waiters are
                            // released.
                            this.commandEvent.Reset();
                            if (command.CommandEvent != null)
                            {
                                command.CommandEvent.Set();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so starts and file changes are serialized across all VideoDriver instances.
        /// </summary>
        private static readonly object ChangeFileLock = new object();

        private void CallInChangeFileLock(Action action)
        {
            bool lockTaken = true;
            try
            {
                Log.Debug("CallInChangeFileLock entered");
                // After a one-minute timeout the action still runs, but without the lock.
                // lockTaken false then prevents Monitor.Exit.
                lockTaken = Monitor.TryEnter(ChangeFileLock, this.maxStartTime);
                if (!lockTaken)
                    Log.Error("Failed Monitor.TryEnter");
                action();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ChangeFileLock);
            }
            Log.Debug("CallInChangeFileLock finished");
        }

        /// <summary> Переход на новый файл</summary>
        private void ProcessChangeFile()
        {
            Log.Info("Change file");
            // Закрываем устройство видеозахвата
            driver.StopSaveFile();
            Log.Info("Driver: recoding is stopped");

            // Закрываем файл и обрабатываем его.
            if (!Storage.Instance.CloseCurrentFile(id, this))
            {
                Log.Info("Last file is bad!!");

                // Если не удалось обработать видеофайл, пробуем перезагрузить камеру
                this.DoCameraRebootIfCan();
            }

            // Синхронизируем время с камерой, перед началом записи видео
            this.DoSynchronizeTime();

            // Получаем настройки хранилища для устройства
            var cfg = VideoStorageConfig.Instance.GetDeviceInfo(this.id);

            // Запускаем запись
            Log.Info("Driver: before starting recording");
            driver.StartSaveFile(cfg.StoragePath, null);
            Log.Info("Driver: recording is started");

            // Запускаем timer
            this.StartWatchTimer();
        }

        private void ProcessStartDriver(DriverCommand command)
        {
            this.DriverStopped = false;

            // Создаем драйвер камеры
            this.driver = this.CreateDriver(command.Parametr as DeviceSettings);

            // Проверим нужно ли удалять папку во временной папке
            this.CheckNeadDeleteTmpDir(driver);

            // Синхронизируем время перед началом записи, право такое видео будет иметь время в принципе похожее на правду
            this.DoSynchronizeTime();

            var info = VideoStorageConfig.Instance.GetDeviceInfo(this.id);

            // FileSaveTime is counted in timer ticks, which are minutes. For example, 30 gives a
            // new file every 30 minutes. The minimum is 1.
            changeFileCounter = Math.Max(1, info.FileSaveTime);

            Call(() =>
            {
                // Стартуем драйвер
                driver.StartSaveFile(info.StoragePath, null);

                this.InitWatchDogTimer();
            }, maxStartTime);

            // A successful start resets the counter, so the next failure logs at Error level.
            this.try2LogCount = 0;
        }

        private void ProcessDriverTimer()
        {
            Log.Debug("ProcessDriverTimer postponeTimeout=" + this.postponeTimeout);

            // Если выдержка после потери связи, то ничего не вызываем.
            if (0 < this.postponeTimeout--)
                return;

            this.LastProcessedTimer = DateTime.Now;

            // Выполняем проверку, что камера жива
            var isCameraConnected = this.IsConnected(ConnectionHelper.LogLevel.None, true);
            if (this.driver.IsCameraStopped() || !isCameraConnected)
            {
                if (this.try2LogCount % VideoDriver.try2LogCountMax == 0)
                    Log.Error("Camera is stopped");
                else
                    Log.Debug("Camera is stopped");

                // Останавливаем webcam timer
                if(this.timer != null)
                    this.timer.Stop();

                // timerCount is non-zero only after at least one healthy tick since the last
                // start, restart or wait. So a camera that failed straight after starting is not
                // rebooted here.
                if (this.timerCount != 0)
                    this.DoCameraRebootIfCan();

                // Чтобы отразить потерю связи с камерой надо увеличить ErrorCounter и через определенный промежуток генерить ошибку.
                bool justRestart = false;
                // postponeTimeout keeps falling on each failed check after the wait. Check 1
                // leaves -1 and check 2 leaves -2, so errors are counted from the second
                // consecutive unreachable check.
                if (!isCameraConnected && this.postponeTimeout < -1)
                {
                    this.errorCounter++;
                    justRestart = this.errorCounter > VideoDriver.errorMaxNoTimeout;
                }

                // The command is enqueued directly because this runs on the worker thread under
                // the lock. The current drain runs it next.
                this.commands.Enqueue(justRestart 
                    ? new DriverCommand(DriverCommandType.WaitForRestartDriver, null)
                    : new DriverCommand(DriverCommandType.RestartDriver, null));
                
                return;
            }
            else
            {
                // One healthy tick clears all accumulated error and postpone state.
                this.errorCounter = 0;
                this.postponeTimeout = 0;
                Log.Debug("ProcessDriverTimer reset postponeTimeout and errorCounter");
            }

            this.timerCount++;

            // При достижении нужного времени переходим на новый файл.
            if (this.timerCount >= this.changeFileCounter)
            {
                Log.Info("Change video file, timerCount: " + this.timerCount);
                this.timerCount = 0;
                
                // Останавливаем webcam timer
                if(this.timer != null)
                    this.timer.Stop();

                // Отправляем камеру на перезапись файла
                this.commands.Enqueue(new DriverCommand(DriverCommandType.ChangeFile, null));
            }
        }

        /// <summary>
        /// The queue is always cleared, which also drops commands queued behind this one. isFinal
        /// only controls the try2LogCount reset.
        /// </summary>
        private void ProcessStopDriver(bool isFinal = true)
        {
            Log.Info("StopDriver");

            // Останавливаем webcam timer
            if (this.timer != null)
            {
                this.timer.Elapsed -= TimerElapsed;
                this.timer.Stop();
                this.timer = null;
            }
            this.CloseDriver(true);
            this.commands.Clear();

            if (isFinal)
            {
                this.try2LogCount = 0;
                Log.Info("Driver Stoped, Exit from WorkerThread()");
            }
        }

        /// <summary> Запускаем timer </summary>
        private void StartWatchTimer()
        {
            // Created again here after ProcessStopDriver has dropped it.
            if (this.timer == null)
                this.InitWatchDogTimer();

            this.timer.Start();
        }

        public bool IsDriverWorked()
        {
            Log.Info("LastProcessedTimer: " + LastProcessedTimer);

            if (this.thread == null)
            {
                Log.Info("Thread stopped");
                return false;
            }

            // 10 minutes equals ten missed ticks. LastProcessedTimer is updated only outside a
            // postpone, so a postpone longer than 10 ticks also returns false.
            if ((DateTime.Now - this.LastProcessedTimer).TotalMinutes > 10)
            {
                Log.Info("Thread deadlocked, LastProcessedTimer=" + LastProcessedTimer);
                return false;
            }

            return true;
        }

        // Событие на обработку ошибок генерируемых видеокамерой
        private void CameraErrorEvent(Guid senderId, ErrorArg arg)
        {
            try
            {
                // Every camera error counts, including ones whose action is Nothing.
                this.errorCounter++;
                Log.ErrorFormat("Driver {0}, error: {1}, ErrorAction: {2}, error counter: {3}", this.id, arg.Description, arg.ErrorAction, errorCounter);

                if (this.ErrorEvent != null)
                {
                    ErrorEvent(senderId, arg);
                }

                // Превращаем ошибку "перезапустить драйвер" после errorMaxNoTimeout в "ожидаем восстановления драйвера"
                var errorAction = arg.ErrorAction;
                // Stop is never downgraded. Any other action becomes WaitForRestart from the 4th
                // error.
                if (this.errorCounter > errorMaxNoTimeout && errorAction != ErrorArg.ErrorActionEnum.Stop )
                {
                    errorAction = ErrorArg.ErrorActionEnum.WaitForRestart;
                }

                switch (errorAction)
                {
                    case ErrorArg.ErrorActionEnum.Nothing:
                        break;

                    case ErrorArg.ErrorActionEnum.Stop:
                        VideoNotificationHelper.SendCameraError(this.GetId(), "Fatal Error: " + arg.Description);
                        this.Stop();
                        break;

                    case ErrorArg.ErrorActionEnum.WaitForRestart:
                        this.ProcessCommand(new DriverCommand(DriverCommandType.WaitForRestartDriver, null));
                        break;

                    case ErrorArg.ErrorActionEnum.Restart:
                        this.ProcessCommand(new DriverCommand(DriverCommandType.RestartDriver, null));
                        break;

                    default:
                        throw new NotSupportedException("e.ErrorAction=" + arg.ErrorAction);
                }
                Log.Info("camera_ErrorEvent end");
            }
            catch (Exception ex)
            {
                Log.Error("camera_ErrorEvent exception: " + ex.Message, ex);
            }
        }

        private void CameraNewFileEvent(Guid senderId, NewFileArg arg)
        {
            // Storage receives the device id in upper case.
            Storage.Instance.MarkNewFile(this.id.ToUpper(), arg.FileName, arg.StartTime);
        }

        /// <summary>
        /// Выполняем действие в текущем потоке
        /// </summary>
        private void Call(Action action, TimeSpan timeout)
        {
            action();
        }

        /// <summary>
        /// Проверяет доступность камеры по IP-адресу (ping).
        /// </summary>
        /// <param name="logging">По умолчанию выводим проблеммы c ping в Error, что видно в логфайле и в UI.</param>
        /// <param name="updateStatus">После проверки соединения обмавим об этом UI. !Не рекоммендуется использовать в потоках кроме UI, т.к. driver.ErrorEvent вызывается по сети</param>
        private bool IsConnected(ConnectionHelper.LogLevel logging, bool updateStatus = false)
        {
            var ipSettings = this.cameraSettings as IPCameraSettings;
            // Non-IP devices are always treated as connected.
            if (ipSettings == null)
                return true;

            bool? result = ConnectionHelper.IsConnected(ipSettings, logging);
            if (result.HasValue && updateStatus)
            {
                if (this.ErrorEvent != null)
                {
                    var ip = string.Empty;
                    if(ipSettings != null)
                        ip = ipSettings.CameraIP;

                    this.ErrorEvent(new Guid(this.cameraSettings.Id), new ErrorArg(result.Value ? Resources.CameraConnected : string.Format(Resources.CameraNoConnection, ip), ErrorArg.ErrorActionEnum.Nothing));
                }
            }

            // An undetermined result (null) counts as not connected here, while
            // DoCameraRebootIfCan lets it through.
            return result.HasValue && result.Value;
        }
    }
}
