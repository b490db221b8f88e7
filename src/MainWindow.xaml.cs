/*
 * Runs a launcher window that keeps a local game install in step with a remote patch set and then
 * starts the game. At construction it loads the remote configuration from a primary link, or from
 * a mirror if that fails, and restores the saved language and one of four patch variants. An
 * update runs on a worker task in fixed steps: fetch update info, create folders, check files in
 * parallel, then run a two-stage pipeline. In that pipeline, download workers fill an unpack
 * queue, and unpack workers verify each file and either finish it or send it back for up to two
 * re-downloads. Starting the game copies variant-specific files into Textures and Maps, sets the
 * native-language flag in Option.ini and launches the executable.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using Updater.Annotations;
using Updater.DataContractModels;
using Updater.Localization;
using Updater.UtillsClasses;
using Ionic.Zip;
using Updater.Models;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Concurrent;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Forms;

namespace Updater
{
  public partial class MainWindow :INotifyPropertyChanged
  {
    /// <summary>
    /// Volatile because the unpack loop reads it on another thread: while it is true, more archives
    /// may still arrive, so that loop keeps polling an empty queue instead of exiting.
    /// </summary>
    private volatile bool _isDownload;

    /// <summary>
    /// Cleared in the unpack loop's finally block, so TryFinish can tell when both pipeline stages
    /// have stopped.
    /// </summary>
    private volatile bool _isUnpacking;

    /// <summary>
    /// True only while AskQuestion's modal box is open; the download dispatch loop sleeps in 100 ms
    /// steps while it is set, so no new download starts until the user answers.
    /// </summary>
    private volatile bool _isQuestion;

    /// <summary>
    /// Initial and maximum count of the download semaphore: at most four download tasks hold a slot
    /// at once.
    /// </summary>
    private const int MaxParallelDownloads = 4;
    /// <summary>
    /// Initial and maximum count of the unpack semaphore, limiting concurrent extractions to three.
    /// </summary>
    private const int MaxParallelUnpacks = 3;

    /// <summary>
    /// Plain wrapper over the volatile field, with no change notification, so it is used only for
    /// thread coordination and never for binding.
    /// </summary>
    public bool IsDownload
    {
      get => _isDownload;
      set => _isDownload = value;
    }
    public bool IsUnpacking
    {
      get => _isUnpacking;
      set => _isUnpacking = value;
    }

    public bool IsQuestion
    {
      get => _isQuestion;
      set => _isQuestion = value;
    }

    /// <summary>
    /// Set by any download or unpack worker that gives up on a file; the final status line reads it
    /// to choose between the success text and the error text.
    /// </summary>
    private volatile bool _hasError;

    /// <summary>
    /// Completed by TryFinish once neither stage is running; DownloadAndUnpacking replaces it at
    /// the start of each run so a finished source from an earlier run is not reused.
    /// </summary>
    private TaskCompletionSource<int> _tcsDownloadUnpucking = new TaskCompletionSource<int>();
    /// <summary>
    /// Files waiting to be fetched. It starts with every file that failed the check and can grow
    /// again when an unpack worker sends a file back for another download.
    /// </summary>
    private ConcurrentQueue<FileModel> _downloadQueue = new ConcurrentQueue<FileModel>();
    /// <summary>
    /// Files whose archive has been downloaded and now wait for extraction and verification.
    /// </summary>
    private ConcurrentQueue<FileModel> _unpuckingQueue = new ConcurrentQueue<FileModel>();
    // Потокобезопасный словарь для отслеживания попыток распаковки
    private readonly ConcurrentDictionary<string, int> _fileRetryCount = new ConcurrentDictionary<string, int>();

    /// <summary>
    /// Entry point of the background task started by StartUpdateTask. It turns a cancellation into
    /// the "cancelled" status and any other exception into a message box plus the error status, so
    /// the continuation UpdateEnd always runs on a completed task.
    /// </summary>
    private void UpdateStart(UpdateTypes type, string updateUrl, string altUpdaterUrl, System.Threading.CancellationToken token)
    {
      try
      {

        Update(type, updateUrl, altUpdaterUrl, token);
      }
      catch (OperationCanceledException)
      {
        Info = _cancelText;
        DownloadInfo = null;
      }
      catch (Exception e)
      {
        MessageBox.Show("Ooops error " + e.Message);
        Info = _updateError;
      }
    }

    /// <summary>
    /// Continuation scheduled on the UI synchronization context, so it may touch controls directly.
    /// It restores the check buttons, hides both cancel buttons and fills both bars to their
    /// maximum. It then clears the transfer labels and drops IsBusy.
    /// </summary>
    private void UpdateEnd(Task obj)
    {
      FullCheck.Visibility = Visibility.Visible;
      Cancel.Visibility = Visibility.Hidden;
      QuickCheck.Visibility = Visibility.Visible;
      Cancel_q.Visibility = Visibility.Hidden;
      ProgressFile = MaxProgressFile;
      ProgressFull = MaxProgressFull;
      DownloadSpeed = "";
      RemainingMegabytes = "";
      DownloadInfo = null;

      IsBusy = false;
      // Forces WPF to re-evaluate every command's CanExecute; without it, the Quick, Full and
      // Start buttons could stay disabled and Cancel stay enabled until the next input event.
      CommandManager.InvalidateRequerySuggested();
      // Clearing the source makes CancelCommand a no-op until StartUpdateTask creates a new one.
      _cts = null;
    }

    /// <summary>
    /// Performs one update pass on the worker thread. The first ten progress points (2 + 5 + 3)
    /// cover the preparation steps; CheckFiles then rescales the bar to the file count. Between
    /// steps it checks the token, so a cancel surfaces as OperationCanceledException to
    /// UpdateStart.
    /// </summary>
    private void Update(UpdateTypes type, string updateUrl, string altUpdaterUrl, System.Threading.CancellationToken token)
    {
      ProgressFull = 0;
      _hasError = false;
      Info = _initText;
      // Read once so the folder and file checks below use the same root even if the user picks
      // another folder meanwhile.
      var savePath = SavePath;
      ProgressFull += 2;
      // The download workers build remote archive paths from this field, so it must hold whichever
      // source actually answered.
      _updateUrl = updateUrl;
      Info = _getUpdateInfo;
      UpdateInfoModel updateInfo;
      
      // The primary patch URL is tried first. On any failure, _updateUrl switches to the mirror so
      // later downloads also come from it. If both fail, one exception carries both messages, with
      // the mirror's exception as the inner one.
      try
      {
        updateInfo = DownloadUtills.GetUpdateInfo(_updateUrl);
      }
      catch (Exception ex)
      {
        try
        {
          _updateUrl = altUpdaterUrl;
          updateInfo = DownloadUtills.GetUpdateInfo(_updateUrl);
        }
        catch (Exception exMirror)
        {
          throw new Exception("Не удалось получить информацию об обновлении. Основной URL: " + ex.Message + ", Альтернативный URL: " + exMirror.Message, exMirror);
        }
      }


      // Builds the flat file list for this update type from the remote folder tree, using the root
      // folder's name as the starting path.
      var allFiles = UpdateUtills.GetAllFileInfos(updateInfo.Folder, type, updateInfo.Folder.Name);

      token.ThrowIfCancellationRequested();

      ProgressFull += 5;
      Info = _createFolders;
      FolderUtills.CheckOrCreateFolders(updateInfo.Folder, savePath);

      token.ThrowIfCancellationRequested();

      ProgressFull += 3;
      Info = _checkFiles;
      // Returns only the files whose local copy failed the check; an empty result means the
      // install is already current.
      var filesForUpdate = CheckFiles(allFiles, savePath, token,type);

      token.ThrowIfCancellationRequested();

      // With work to do, the pipeline runs synchronously here and posts its own final status. With
      // nothing to do, only the transfer labels are cleared on the UI thread and the status is set
      // just below.
      if (filesForUpdate.Any())
        DownloadAndUnpacking(filesForUpdate, token);
      else Dispatcher.BeginInvoke((Action)delegate
         {
           RemainingMegabytes = string.Empty;
           DownloadSpeed = string.Empty;
           DownloadInfo = null;
         });

      if (!filesForUpdate.Any())
        Info = !_hasError ? _updateSuccess : _updateError;
     

      // Ends the pass with a full bar; UpdateEnd later sets both values to the maximums again.
      MaxProgressFull = 100;
      ProgressFull = 100;

    }

      /// <summary>
      /// Checks every file in parallel across all processor cores and collects those needing an
      /// update. A file is selected when UpdateUtills.CheckFile returns false with its last
      /// argument false. The bag gives no order, so the returned array's order varies between runs.
      /// An empty input sets the maximum to 0 and returns an empty array.
      /// </summary>
      public FileModel[] CheckFiles(IEnumerable<FileModel> files, string rootPath, System.Threading.CancellationToken token, UpdateTypes type)
      {
          // Преобразуем в List для обращения по индексу
          var filesList = files.ToList();
          // The bar's maximum becomes the file count, so each checked file moves it by one step;
          // for 250 files, 125 checked shows half.
          MaxProgressFull = filesList.Count;
          ProgressFull = 0;

          // Потокобезопасная коллекция для хранения файлов, требующих обновления
          var filesForUpdate = new ConcurrentBag<FileModel>();
          // Объект для синхронизации обновления прогресса
          object progressLock = new object();
          int processedCount = 0;

          // Cancellation is swallowed here, so a partial list is returned. Update's next
          // ThrowIfCancellationRequested then raises the cancel anyway.
          try
          {
              // Параллельно обрабатываем список файлов.
              // Параметр ParallelOptions позволяет задать максимальное количество одновременных операций.
              ParallelOptions options = new ParallelOptions
              {
                  CancellationToken = token,
                  MaxDegreeOfParallelism = Environment.ProcessorCount // можно регулировать
              };

              Parallel.ForEach(filesList, options, file =>
              {
                  token.ThrowIfCancellationRequested();

                  // Если файл нужно обновить, добавляем его в потокобезопасную коллекцию
                  if (!UpdateUtills.CheckFile(rootPath, file, type, false))
                      filesForUpdate.Add(file);

                  // Обновляем прогресс в потокобезопасном режиме
                  lock (progressLock)
                  {
                      processedCount++;
                      ProgressFull = processedCount;
                  }
              });
          }
          catch (OperationCanceledException)
          {
          }

          return filesForUpdate.ToArray();
      }


      /// <summary>
      /// Runs one download-and-unpack pass for the given files and blocks the worker thread until
      /// both stages finish. It first resets the shared counters and queues. It then starts one
      /// dispatcher task per stage and waits for both with the token, so a cancel is thrown out of
      /// this method to UpdateStart.
      /// </summary>
      private void DownloadAndUnpacking(FileModel[] filesForUpdate, System.Threading.CancellationToken token)
    {
      _hasError = false;
      MaxProgressFull = filesForUpdate.Length;
      ProgressFull = 0;

      _tcsDownloadUnpucking = new TaskCompletionSource<int>();
      // Retry counts are per run: clearing them gives every file a fresh budget of two
      // re-downloads.
      _fileRetryCount.Clear();

      // Totals are computed under the same lock the unpack workers use when adding finished sizes.
      lock (_totalBytesLock)
      {
        _totalBytesToDownload = 0;
        _downloadedBytes = 0;
        foreach (var file in filesForUpdate)
        {
          _totalBytesToDownload += (ulong)file.Size;

          // Проверяем существующие файлы (скачанные частично или полностью)
          if (UpdateUtills.CheckFile(SavePath, file, UpdateTypes.Full, false))
          {
            _downloadedBytes += (ulong)file.Size;
          }
        }
        double downloadedMb = _downloadedBytes / 1024.0 / 1024.0;
        double totalMb = _totalBytesToDownload / 1024.0 / 1024.0;
        // When the total is zero, only the downloaded amount is shown, without a denominator.
        var initialText = totalMb > 0 ? $"{downloadedMb:0.00} / {totalMb:0.00} Мб" : $"{downloadedMb:0.00} Мб";
        Dispatcher.BeginInvoke((Action)(() => RemainingMegabytes = initialText));
      }

      _downloadQueue = new ConcurrentQueue<FileModel>(filesForUpdate);
      _unpuckingQueue = new ConcurrentQueue<FileModel>();

      // Both flags are raised before either task starts, so the unpack loop cannot see IsDownload
      // false and exit before the downloader begins.
      IsDownload = true;
      IsUnpacking = true;

      Task downloadTask = Task.Run(() => DownloadFilesParallel(token), token);
      Task unpackTask = Task.Run(() => UnpackingFilesParallel(token), token);

      // Passing the token lets a cancel stop the wait at once, even while worker tasks are still
      // winding down.
      Task.WaitAll(new[] { downloadTask, unpackTask }, token);

      token.ThrowIfCancellationRequested();

      // The final status is posted only after both stages have ended, so it reflects every error
      // any worker recorded.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        RemainingMegabytes = string.Empty;
        DownloadSpeed = string.Empty;
        DownloadInfo = null;
        Info = !_hasError ? _updateSuccess : _updateError;
      }));
    }

    /// <summary>
    /// Dispatcher for the download stage. It pulls files from _downloadQueue and starts each
    /// download on its own task, throttled by a semaphore. A successful download is handed to the
    /// unpack queue. The loop ends only when _filesToFinish reaches zero, which happens after the
    /// unpack stage has verified or given up on every file, because files may come back for another
    /// attempt.
    /// </summary>
    private void DownloadFilesParallel(CancellationToken token)
    {
      // Сброс общего счётчика (если требуется)
      lock (_bytesLock)
      {
        allBytes = 0;
        bytesReceivedAtLastTick = 0;
      }

      // Запускаем таймер для вычисления скорости
      var timer = CreateDownloadTimer();
      timer.Start();

      // Семафор на количество одновременных скачиваний
      using (var semaphore = new SemaphoreSlim(MaxParallelDownloads, MaxParallelDownloads))
      {
        var downloadTasks = new List<Task>();

        // Файлы, которые ещё не прошли скачивание, распаковку и проверку, чтобы понять когда остановиться
        _filesToFinish = _downloadQueue.Count;

        try
        {
          // Цикл, пока не готовы все файлы: распаковка может вернуть файл в очередь
          while (_filesToFinish > 0 || _downloadQueue.Any())
          {
            //Если подтверждение необходимо заново скачать файл ждем 
            while (IsQuestion)
            {
              Thread.Sleep(100);
            }
            token.ThrowIfCancellationRequested();

            if (_downloadQueue.TryDequeue(out var file))
            {
              // Важно: обёртываем код запуска нового таска в try/finally
              // так если выбросится исключение или отмена, не будет двойного release().
              bool semaphoreAcquired = false;
              // The flag records whether Wait succeeded, so the catch below releases the slot only
              // if this iteration actually took one.
              try
              {
                // Ожидаем освобождения слота (учитывая token => может сразу бросить OperationCanceledException)
                semaphore.Wait(token);
                semaphoreAcquired = true;

                Task downloadTask = Task.Run(() =>
                {
                  try
                  {
                    try
                    {
                      // Path.Combine adds no separator after a trailing '/' and otherwise inserts
                      // '\'. The remote archive path is the update URL, the file's remote folder
                      // and the file name with ".zip" added.
                      var remotePath = Path.Combine(_updateUrl, file.Path, file.Name + ".zip");
                      var localPath = Path.Combine(SavePath, file.SavePath, file.Name + ".zip");

                      Dispatcher.BeginInvoke((Action)(() => Info = new LocString("Качаем " + file.Name, "Download " + file.Name, "Завантажити " + file.Name, null)));
                      // Resumes from any partial archive left on disk and retries once inside
                      // Download before an exception reaches this task.
                      Download(localPath, remotePath, file, token);
                      Dispatcher.BeginInvoke((Action)(() => Info = new LocString("Скачали " + file.Name, "Downloaded " + file.Name, "Завантажено " + file.Name, null)));

                      // Hands the archive to the unpack stage; _filesToFinish is left unchanged
                      // until that stage decides the file's fate.
                      _unpuckingQueue.Enqueue(file);
                    }
                    catch (OperationCanceledException)
                    { }
                    catch (Exception e)
                    {
                      _hasError = true;
                      // A failed download ends that file for this run, so the counter drops here
                      // or the dispatch loop would wait forever for it.
                      Interlocked.Decrement(ref _filesToFinish);
                      var errorMsg = new LocString("Не удалось скачать " + file.Name + " [" + e.Message + "]",
                                                   "Error download " + file.Name + " [" + e.Message + "]",
                                                   "Помилка завантаження " + file.Name + " [" + e.Message + "]",
                                                   null);
                      Dispatcher.BeginInvoke((Action)(() => MessageBox.Show(errorMsg.GetLocStr)));
                      // The partial archive is removed, so the next run fetches this file from the
                      // beginning instead of resuming it.
                      if (File.Exists(Path.Combine(SavePath, file.SavePath, file.Name + ".zip")))
                        File.Delete(Path.Combine(SavePath, file.SavePath, file.Name + ".zip"));
                    }
                  }
                  finally
                  {
                    // Each acquired slot is released exactly once, here. ObjectDisposedException
                    // is caught because the using block may already have disposed the semaphore
                    // when a late task finishes after a cancel.
                    try
                    {
                      semaphore.Release();
                    }
                    catch (ObjectDisposedException)
                    { } // Семафор уже удалён — игнорируем
                  }
                }, token);

                downloadTasks.Add(downloadTask);
              }
              catch (OperationCanceledException)
              {
                // Если задача была отменена во время ожидания слота:
                // Не делаем semaphore.Release() второй раз (не acquired),
                // просто выходим из цикла:
                if (semaphoreAcquired)
                {
                  try
                  {
                    semaphore.Release();
                  }
                  catch (ObjectDisposedException) { }
                }
                break;
              }
            }
            else
            {
              // Short sleep while the queue is empty but files are still being unpacked, to avoid
              // a busy spin.
              Thread.Sleep(50);
            }
          }

          // Ждём завершения всех тасок
          try
          {
            // Waits for downloads already started. On cancel, only the per-file label is cleared;
            // the finally block still runs.
            Task.WaitAll(downloadTasks.ToArray(), token);
          }
          catch (OperationCanceledException)
          {
                Dispatcher.BeginInvoke((Action)(() => DownloadInfo = null));
          }
        }
        finally
        {
          // Останавливаем таймер, уничтожаем
          timer.Stop();
          Dispatcher.BeginInvoke((Action)(() =>
          {
            DownloadSpeed = string.Empty;
            RemainingMegabytes = string.Empty;
          }));
          timer.Dispose();

          // Lowering the flag lets the unpack loop exit once its queue is empty. TryFinish
          // completes the shared signal if unpacking has already stopped.
          IsDownload = false;
          TryFinish();
        }
      }
    }

    /// <summary>
    /// The last value of allBytes seen by the timer. It and allBytes are guarded by _bytesLock,
    /// because several downloads add to allBytes while the timer reads it.
    /// </summary>
    private ulong bytesReceivedAtLastTick = 0;
    /// <summary>
    /// Count of files in the current run that are not yet finished; changed only through
    /// Interlocked because download and unpack tasks decrement it concurrently.
    /// </summary>
    private int _filesToFinish;
    /// <summary>
    /// Total bytes received by every download task in this run, increased one chunk at a time.
    /// </summary>
    private ulong allBytes = 0;
    private readonly object _bytesLock = new object();
    /// <summary>
    /// Sum of the sizes of all files in this run, with _downloadedBytes as the part already
    /// verified. Both are guarded by _totalBytesLock and feed the "done / total" label.
    /// </summary>
    private ulong _totalBytesToDownload = 0;
    private ulong _downloadedBytes = 0;
    private readonly object _totalBytesLock = new object();

    /// <summary>
    /// Builds a one-second timer whose Elapsed handler runs on a thread-pool thread. The handler
    /// reads and advances the sample under _bytesLock, so the difference is the number of bytes
    /// received since the previous tick.
    /// </summary>
    private System.Timers.Timer CreateDownloadTimer()
    {
      var timer = new System.Timers.Timer
      {
        Interval = 1000 // один тик в секунду
      };

      timer.Elapsed += (o, op) =>
      {
        string speedText;

        // Считываем общее количество принятых байт:
        ulong current;
        ulong last;
        lock (_bytesLock)
        {
          current = allBytes;
          last = bytesReceivedAtLastTick;
          // Запоминаем "сколько было в прошлый раз"
          bytesReceivedAtLastTick = current;
        }

        // delta = байты, полученные за эту секунду
        var delta = current - last;

        // Chooses the unit by size. For example, 1572864 bytes shows "1.50 Mb/s", 2048 shows "2.00
        // Kb/s" and 500 shows "500 B/s".
        if (delta >= 1024 * 1024)
        {
          // Мегабайты/с
          speedText = $"{(delta / 1024.0 / 1024.0):0.00} Mb/s";
        }
        else if (delta >= 1024)
        {
          // Килобайты/с
          speedText = $"{(delta / 1024.0):0.00} Kb/s";
        }
        else
        {
          // Байты/с
          speedText = $"{delta} B/s";
        }

        // Обновляем UI
        Dispatcher.BeginInvoke((Action)(() =>
            DownloadSpeed = speedText
        ));
      };

      return timer;
    }

    /// <summary>
    /// Dispatcher for the unpack stage, running at most three extractions at once. It keeps polling
    /// while the downloader is active or archives are waiting. Each archive is extracted and then
    /// checked. A good file counts as finished; a bad one is cleaned up and sent back to the
    /// download queue up to twice before the stage gives up on it.
    /// </summary>
    private void UnpackingFilesParallel(System.Threading.CancellationToken token)
    {
      using (var semaphore = new SemaphoreSlim(MaxParallelUnpacks, MaxParallelUnpacks))
      {
        var unpackTasks = new List<Task>();
        // Counts only verified files, so the overall bar shows successes against the number of
        // files in the run.
        int processedCount = 0; // общее число обработанных файлов
        object progressLock = new object();

        try
        {
          // IsDownload stays true until the download loop has seen every file finished, so this
          // loop does not stop while a requeued file could still return.
          while (IsDownload || _unpuckingQueue.Any())
          {
            token.ThrowIfCancellationRequested();

            if (_unpuckingQueue.TryDequeue(out var file))
            {
              bool semaphoreAcquired = false;
              try
              {
                // Ждём слот
                semaphore.Wait(token);
                semaphoreAcquired = true;

                // Запускаем распаковку в отдельном таске
                Task unpackTask = Task.Run(() =>
                {
                  try
                  {
                    token.ThrowIfCancellationRequested();

                    // Обновляем Info в UI-потоке
                    Dispatcher.BeginInvoke((Action)(() =>
                        Info = new LocString("Распаковаем " + file.Name, "Unpacking " + file.Name, "Розпакування " + file.Name, null)
                    ));
                    
                    // Если нужно удалить tmp
                    if (!_updateConfig.NotDeleteTmp &&
                        File.Exists(Path.Combine(SavePath, file.SavePath, file.Name + ".tmp")))
                      File.Delete(Path.Combine(SavePath, file.SavePath, file.Name + ".tmp"));

                    var filePath = Path.Combine(SavePath, file.SavePath, file.Name);
                    var fileFolderPath = Path.Combine(SavePath, file.SavePath);
                    
                    // Выполняем распаковку (в фоне)
                    Unpacking(fileFolderPath, filePath, token);

                    // Снова говорим пользователю, что проверяем
                    Dispatcher.BeginInvoke((Action)(() =>
                        Info = new LocString("Проверяем " + file.Name, "Checking " + file.Name, "Перевірка " + file.Name, null)
                    ));

                    // Проверяем, удалось ли
                    if (UpdateUtills.CheckFile(SavePath, file, UpdateTypes.Full, true))
                    {
                      // Удаляем загрузочный .zip
                      File.Delete(filePath + ".zip");
                      Interlocked.Decrement(ref _filesToFinish);

                      ulong downloaded;
                      ulong total;
                      lock (_totalBytesLock)
                      {
                        // The file's full size is added at verification time, not during download,
                        // so the "done / total" label moves in whole-file steps.
                        _downloadedBytes += (ulong)file.Size;
                        downloaded = _downloadedBytes;
                        total = _totalBytesToDownload;
                      }

                      // Обновляем общий прогресс (ProgressFull) для UI
                      lock (progressLock)
                      {
                        processedCount++;
                        int newCount = processedCount;
                        // The count is copied into a local first, so the posted delegate shows the
                        // value from this moment rather than a later one.
                        Dispatcher.BeginInvoke((Action)(() =>
                            ProgressFull = newCount
                        ));
                      }

                      double downloadedMb = downloaded / 1024.0 / 1024.0;
                      double totalMb = total / 1024.0 / 1024.0;
                      var remainingText = totalMb > 0 ? $"{downloadedMb:0.00} / {totalMb:0.00} Мб" : $"{downloadedMb:0.00} Мб";
                      Dispatcher.BeginInvoke((Action)(() =>
                          RemainingMegabytes = remainingText
                      ));
                    }
                    else
                    {
                      // Если проверка не прошла, пробуем снова
                      var fileKey = file.Path + "\\" + file.Name;
                      // Returns 1 on the first failure of a file, then 2, then 3.
                      int retryCount = _fileRetryCount.AddOrUpdate(fileKey, 1, (key, value) => value + 1);
                      
                      // The first and second failures lead to a fresh download; the third gives
                      // up. For example, counts 1 and 2 show "(1/2)" and "(2/2)" and requeue the
                      // file, while count 3 reports failure "after 3 attempts".
                      if (retryCount <= 2)
                      {
                        // Удаляем битые файлы
                        try { 
                            var zipFile = Path.Combine(SavePath, file.SavePath, file.Name + ".zip");
                            if (File.Exists(zipFile)) {
                                File.Delete(zipFile);
                            }
                        }
                        catch (Exception) { /* игнорируем */ }
                          
                        // Удаляем временные файлы
                        try { 
                            var tmpFile = Path.Combine(SavePath, file.SavePath, file.Name + ".tmp");
                            if (File.Exists(tmpFile)) {
                                File.Delete(tmpFile);
                            }
                        }
                        catch (Exception) { /* игнорируем */ }
                          
                        // Удаляем уже распакованный файл, если он существует
                        try { 
                            var dataFile = Path.Combine(SavePath, file.SavePath, file.Name);
                            if (File.Exists(dataFile)) {
                                File.Delete(dataFile);
                            }
                        }
                        catch (Exception) { /* игнорируем */ }
                        
                        // Снова отправляем в очередь загрузки
                        _downloadQueue.Enqueue(file);
                        
                        Dispatcher.BeginInvoke((Action)(() =>
                          Info = new LocString($"Повторная попытка скачивания {file.Name} ({retryCount}/2)",
                                               $"Retry downloading {file.Name} ({retryCount}/2)",
                                               $"Повторна спроба завантаження {file.Name} ({retryCount}/2)",
                                               null)
                        ));
                      }
                      else
                      {
                        _hasError = true;
                        // Giving up ends the file for this run, so it leaves the finish count and
                        // marks the whole run as failed.
                        Interlocked.Decrement(ref _filesToFinish);
                        var errorMsg = new LocString($"Не удалось распаковать {file.Name} после {retryCount} попыток",
                                                     $"Failed to unpack {file.Name} after {retryCount} attempts",
                                                     $"Не вдалося розпакувати {file.Name} після {retryCount} спроб",
                                                     null);
                        Dispatcher.BeginInvoke((Action)(() =>
                          MessageBox.Show(errorMsg.GetLocStr)
                        ));
                      }
                    }
                  }
                  catch (OperationCanceledException)
                  {
                    // Отмена: ничего делать не нужно
                  }
                  catch (Exception ex)
                  {
                    // Обработка исключений распаковки
                    var fileKey = file.Path + "\\" + file.Name;
                    int retryCount = _fileRetryCount.AddOrUpdate(fileKey, 1, (key, value) => value + 1);
                    
                    if (retryCount <= 2)
                    {
                      // Очистка и повторная попытка
                      try { 
                          var zipFile = Path.Combine(SavePath, file.SavePath, file.Name + ".zip");
                          if (File.Exists(zipFile)) {
                              File.Delete(zipFile);
                          }
                      }
                      catch (Exception) { /* игнорируем */ }
                        
                      try { 
                          var tmpFile = Path.Combine(SavePath, file.SavePath, file.Name + ".tmp");
                          if (File.Exists(tmpFile)) {
                              File.Delete(tmpFile);
                          }
                      }
                      catch (Exception) { /* игнорируем */ }
                        
                      try { 
                          var dataFile = Path.Combine(SavePath, file.SavePath, file.Name);
                          if (File.Exists(dataFile)) {
                              File.Delete(dataFile);
                          }
                      }
                      catch (Exception) { /* игнорируем */ }
                      
                      _downloadQueue.Enqueue(file);
                      
                      Dispatcher.BeginInvoke((Action)(() =>
                        Info = new LocString($"Ошибка распаковки {file.Name}, повторная попытка ({retryCount}/2)",
                                             $"Unpacking error {file.Name}, retry ({retryCount}/2)",
                                             $"Помилка розпакування {file.Name}, повторна спроба ({retryCount}/2)",
                                             null)
                      ));
                    }
                    else
                    {
                      _hasError = true;
                      Interlocked.Decrement(ref _filesToFinish);
                      var errorMsg = new LocString($"Не удалось распаковать {file.Name} после {retryCount} попыток: {ex.Message}",
                                                   $"Failed to unpack {file.Name} after {retryCount} attempts: {ex.Message}",
                                                   $"Не вдалося розпакувати {file.Name} після {retryCount} спроб: {ex.Message}",
                                                   null);
                      Dispatcher.BeginInvoke((Action)(() =>
                        MessageBox.Show(errorMsg.GetLocStr)
                      ));
                      
                      // Выполняем очистку в случае ошибки
                      try {
                          if (File.Exists(Path.Combine(SavePath, file.SavePath, file.Name + ".zip")))
                              File.Delete(Path.Combine(SavePath, file.SavePath, file.Name + ".zip"));
                          if (File.Exists(Path.Combine(SavePath, file.SavePath, file.Name + ".tmp")))
                              File.Delete(Path.Combine(SavePath, file.SavePath, file.Name + ".tmp"));
                          if (File.Exists(Path.Combine(SavePath, file.SavePath, file.Name)))
                              File.Delete(Path.Combine(SavePath, file.SavePath, file.Name));
                      } catch { /* игнорируем */ }
                    }
                  }
                  finally
                  {
                    // Освобождаем слот
                    semaphore.Release();
                  }
                }, token);

                unpackTasks.Add(unpackTask);
              }
              catch (OperationCanceledException)
              {
                if (semaphoreAcquired)
                {
                  try { semaphore.Release(); }
                  catch (ObjectDisposedException) { }
                }
                break;
              }
            }
            else
            {
              // Если очередь пуста, ждём небольшой интервал, чтобы не крутить цикл вхолостую
              Thread.Sleep(100);
            }
          }

          // Ждём, когда все таски распаковки завершатся
          try
          {
            Task.WaitAll(unpackTasks.ToArray(), token);
          }
          catch (OperationCanceledException)
          {
            // Even after a cancelled wait, the finally block lowers IsUnpacking so TryFinish can
            // complete the run signal.
            this.Dispatcher.BeginInvoke((Action)(() => DownloadInfo = null));
          }
        }
        finally
        {
          IsUnpacking = false;
          TryFinish();
        }
      }
    }

    /// <summary>
    /// Downloads one archive, resuming it if part is already on disk. The request asks for bytes
    /// from the local length onward and appends them. Each chunk is checked for cancel, added to
    /// the shared byte counter and reported on the file's progress bar. Any failure except a cancel
    /// gets exactly one more attempt through the recursive call with retry false.
    /// </summary>
    private void Download(string savePath, string remotePath, FileModel file, System.Threading.CancellationToken token, bool retry = true)
    {
      try
      {
        long filelength = 0;

        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(remotePath);
        httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
        httpWebRequest.UserAgent = "updaterhasfhbrrj";
        // Both the overall and the read/write timeouts are 300000 ms, that is five minutes.
        httpWebRequest.Timeout = 300000;
        httpWebRequest.ReadWriteTimeout = 300000;

        if (File.Exists(savePath))
        {
          filelength = new FileInfo(savePath).Length;
        }

        // For a new file the range starts at 0. For a 40 MiB partial file it starts at byte
        // 41943040, so only the rest is sent.
        httpWebRequest.AddRange(filelength);

        using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
          using (var serverStream = httpWebResponse.GetResponseStream())
          {
            // With a range request this is the length of the remaining part, not of the whole
            // archive.
            long fileSize = httpWebResponse.ContentLength;

            // A new file is created; an existing partial one is opened for appending, so resumed
            // bytes land after the existing data.
            using (FileStream fileStream = filelength == 0
                                         ? new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None)
                                         : new FileStream(savePath, FileMode.Append, FileAccess.Write, FileShare.None))
            {
              int bytesSize;
              var downloadBuffer = new byte[1024 * 1024];
              // The file bar's maximum is the whole archive. For example, 40 MiB on disk plus 60
              // MiB remaining gives 100 MiB, and at 70 MiB written the label shows 70%.
              long maxProgress = fileSize + filelength;
              this.Dispatcher.BeginInvoke((Action)(() =>
                  MaxProgressFile = maxProgress));

              // Счетчик сохранения уже записанных байт — для обновления UI
              long lastReportedLength = 0;

              while ((bytesSize = serverStream.Read(downloadBuffer, 0, downloadBuffer.Length)) > 0)
              {
                // Checked after each read, so a cancel stops the transfer within one buffer of up
                // to 1 MiB.
                token.ThrowIfCancellationRequested();

                fileStream.Write(downloadBuffer, 0, bytesSize);

                // Учитываем, что скачали новые bytesSize
                lock (_bytesLock)
                {
                  allBytes += (ulong)bytesSize;
                }

                // Текущий размер файла
                var currentLength = fileStream.Length;
                // UI updates are limited to one per MiB written, plus one when the file reaches
                // its expected length, to avoid flooding the dispatcher with a post per chunk.
                if (currentLength - lastReportedLength > (1024 * 1024) || currentLength == maxProgress)
                {
                  lastReportedLength = currentLength;
                  int percent = maxProgress > 0
                                ? (int)((currentLength * 100) / maxProgress)
                                : 0;
                  this.Dispatcher.BeginInvoke((Action)(() =>
                  {
                    ProgressFile = currentLength;
                    DownloadInfo = new LocString($"Скачивание {file.Name} {percent}%",
                                                 $"Downloading {file.Name} {percent}%",
                                                 $"Завантаження {file.Name} {percent}%",
                                                 null);
                  }));
                }
              }
              this.Dispatcher.BeginInvoke((Action)(() =>
                  DownloadInfo = null));
            }
          }
        }

      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception e)
      {
        if (retry)
        {
          // A partial file is deleted only for an HTTP protocol error, so the retry requests the
          // whole file. Other errors keep it, and the retry resumes from its length.
          if (File.Exists(savePath) && (e as WebException)?.Status == WebExceptionStatus.ProtocolError) File.Delete(savePath);
          Download(savePath, remotePath, file, token, false);
        }
        else
        {
          // On the second failure the exception goes to the download task, which counts the file
          // as finished with an error.
          throw e;
        }
      }
    }

    /// <summary>
    /// Extracts every entry of the archive named filePath + ".zip" into the target folder,
    /// replacing existing files without asking. Cancellation is checked between entries, so a large
    /// entry in progress finishes before a cancel is seen.
    /// </summary>
    private static void Unpacking(string fileFolderPath, string filePath, System.Threading.CancellationToken token)
    {
        using (ZipFile unzipFile = ZipFile.Read(filePath + ".zip"))
        {
            foreach (ZipEntry zipEntry in unzipFile)
            {
                token.ThrowIfCancellationRequested();
                zipEntry.Extract(fileFolderPath, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
    /// <summary>
    /// Called from the finally blocks of both stages; only the second caller finds both flags
    /// cleared. TrySetResult makes a repeated call harmless.
    /// </summary>
    private void TryFinish()
    {
      if (!IsDownload && !IsUnpacking)
      {
        _tcsDownloadUnpucking.TrySetResult(1);
      }
    }

    /// <summary>
    /// Shows a yes/no box and raises IsQuestion for its whole duration, which pauses the download
    /// dispatcher; returns true only for Yes.
    /// </summary>
    public bool AskQuestion(string message)
    {
      IsQuestion = true;
      var messageBoxResult = MessageBox.Show(message, "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
      IsQuestion = false;
      return messageBoxResult == MessageBoxResult.Yes;
    }
    //Get remote version of updater, return 0 if not found
    private int GetRemoteVersion(string link)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.Headers["UserAgent"] = "updaterhasfhbrrj";

          string version = client.DownloadString(Path.Combine(link, "updaterver.txt"));
          return Convert.ToInt32(version);
        }
      }
      catch
      {
        return 0;
      }
    }
    //Download Remote file
    private bool DownloadFile(string link, string fileName)
    {
      try
      {
        using (var client = new WebClient())
        {
          client.Headers["UserAgent"] = "updaterhasfhbrrj";
          client.DownloadFile(Path.Combine(link, fileName), fileName);
          if (File.Exists(fileName)) return true;
          else return false;
        }
      }
      catch
      {
        return false;
      }
    }
    //Binding Properties
    #region proerties

    public string SavePath
    {
      // Root folder of the install, bound in the UI; the update, the file checks and the game
      // start all resolve paths against it.
      get { return _savePath; }
      set { _savePath = value; OnPropertyChanged("SavePath"); }
    }

    public bool IsBusy
    {
      // Drives the command CanExecute rules: Cancel is enabled only while busy, and Quick, Full
      // and Start only while idle.
      get { return _isBusy; }
      set { _isBusy = value; OnPropertyChanged("IsBusy"); }
    }

    #endregion
    //Define Commands
    public ICommand ExitCommand { get; set; }
    public ICommand TrayCommand { get; set; }
    public ICommand OpenFromTrayCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand QuickCommand { get; set; }
    public ICommand FullCommand { get; set; }
    public ICommand StartCommand { get; set; }
    //Callback For Loading Dll Resources
    private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      if (args.Name.Contains("Hardcodet"))
      {
        return Assembly.Load(Properties.Resources.Hardcodet_Wpf_TaskbarNotification);
      }
      else return null;
    }

    /// <summary>
    /// Lets the borderless window be dragged by holding the left button on the grid.
    /// </summary>
    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed) DragMove();
    }
    //Define Mehods for PropertyNotifyChanged 
    #region PropertysNotifies

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Raises the change for the given name so bindings reread it; with no subscribers nothing
      // happens.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
    //Create All Commands
    private void CreateCommands()
    {
      ExitCommand = new RelayCommand(o =>
      {
        TaskBarIco.Visibility = Visibility.Hidden;
        if (LightPatch.IsChecked == true) Properties.Settings.Default.PatchType = 0;
        else if (RegularPatch.IsChecked == true) Properties.Settings.Default.PatchType = 1;
        else if (WinterPatch.IsChecked == true) Properties.Settings.Default.PatchType = 2;
        else if (Serverx40.IsChecked == true) Properties.Settings.Default.PatchType = 3;

        Properties.Settings.Default.LightPatch = LightPatch.IsChecked == true;
        Properties.Settings.Default.Save();
        System.Windows.Application.Current.Shutdown();
      }, null);
      TrayCommand = new RelayCommand(o =>
      {
        // The balloon shows the overall percentage before the window is minimized, for example 30
        // of 60 shows "50%".
        ShowStandardBalloon(ProgressFull * 100 / MaxProgressFull);
        WindowState = WindowState.Minimized;
      }, null);
      OpenFromTrayCommand = new RelayCommand(o =>
      {
        WindowState = WindowState.Normal;
      }, null);
      CancelCommand = new RelayCommand(o =>
      {
        // Cancels the running update; the token reaches the check, download and unpack loops.
        _cts?.Cancel();
      }, can => IsBusy);
      QuickCommand = new RelayCommand(o => StartUpdateTask(UpdateTypes.Quick), can => !IsBusy);
      FullCommand = new RelayCommand(o => StartUpdateTask(UpdateTypes.Full), can => !IsBusy);
      StartCommand = new RelayCommand(o => StartGame(), can => !IsBusy);
    }

    /// <summary>
    /// Launches the game for the selected variant. It saves the variant flag, checks that the
    /// executable exists under SavePath and copies variant files into Textures and Maps. It then
    /// sets the language flag in the game folder's Option.ini and starts the process with the game
    /// folder as working directory.
    /// </summary>
    private void StartGame()
    {
      // Сохраняем выбранный тип патча
      Properties.Settings.Default.LightPatch = LightPatch.IsChecked == true;
      Properties.Settings.Default.Save();
      
      String currentGamePath = GetCurrentGamePath();
      // The configured relative path is split on '/' only; its first segment is taken as the game
      // folder. For example, "A/B.exe" gives "A".
      String[] parts = currentGamePath.Split('/');
      String gameDir = parts[0];
      
      String fullPath = Path.Combine(SavePath, currentGamePath);
      
      // Проверяем, существует ли исполняемый файл
      if (!File.Exists(fullPath))
      {
        MessageBox.Show("Not found l2.exe");
        return;
      }
      
      string texturesFolder = Path.Combine(SavePath, "Textures");
      // Copy errors are shown in a message box inside MakeServer, so a missing variant folder does
      // not stop the launch.
      MakeServer(texturesFolder);
      
      string mapsFolder = Path.Combine(SavePath, "Maps");
      MakeServer(mapsFolder);

      MakeLocalization(Path.Combine(SavePath, gameDir));
      Properties.Settings.Default.Save();

      ProcessStartInfo startInfo = new ProcessStartInfo
      {
        FileName = fullPath,
        WorkingDirectory = Path.Combine(SavePath, gameDir),
      };

      Process.Start(startInfo);
    }
    /// <summary>
    /// Copies the top-level files of the "light" or "full" subfolder over the folder itself,
    /// depending on the LightPatch radio button; errors are shown, not thrown.
    /// </summary>
    private void MakeLight(string folder)
    {
      try
      {
        var lightFolder = Path.Combine(folder, "light");
        var fullFolder = Path.Combine(folder, "full");
        if (LightPatch.IsChecked == true)
        {
          CopyAll(lightFolder, folder);
        }
        else
        {
          CopyAll(fullFolder, folder);
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
      }
    }

    /// <summary>
    /// Copies the top-level files of the selected variant's subfolder over the folder itself. Light
    /// uses "x500", Winter "x20-winter", the fourth button "x40-winter", and any other choice
    /// "x20". Errors are shown, not thrown.
    /// </summary>
    private void MakeServer(string folder)
    {
      try
      {
        var lightFolder = Path.Combine(folder, "x500");
        var x20 = Path.Combine(folder, "x20");
        var x20winter = Path.Combine(folder, "x20-winter");
        var x40winter = Path.Combine(folder, "x40-winter");
        if (LightPatch.IsChecked == true)
        {
          CopyServer(lightFolder, folder);
        }
        else if (WinterPatch.IsChecked == true)
        {
          CopyServer(x20winter, folder);
        }
        else if (Serverx40.IsChecked == true)
        {
          CopyServer(x40winter, folder);
        }
        else
        {
          CopyServer(x20, folder);
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
      }
    }

    /// <summary>
    /// Copies only the files directly inside the source folder, not its subfolders, and overwrites
    /// existing ones.
    /// </summary>
    internal static void CopyAll(string from, string to)
    {
      foreach (var file in Directory.GetFiles(from))
      {
        File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
      }
    }

    internal static void CopyServer(string from, string to)
    {
      foreach (var file in Directory.GetFiles(from))
      {
        File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
      }
    }

    /// <summary>
    /// Sets IsNative to 1 when the Russian or Ukrainian language is chosen and to 0 otherwise. An
    /// existing Option.ini keeps its other content, and each "IsNative=" line has its value
    /// replaced up to the line end. A missing file is created with that single line.
    /// </summary>
    private void MakeLocalization(string folder)
    {
      try
      {
        var optionFile = Path.Combine(folder, "Option.ini");
        if (File.Exists(optionFile))
        {
          var text = File.ReadAllText(optionFile);
          if(RusRadio.IsChecked == true || UaRadio.IsChecked == true)
          {
            // If the existing file has no IsNative line, nothing matches and the text is written
            // back unchanged.
            text = Regex.Replace(text, @"IsNative=.*", @"IsNative=1");
          }
          else
          {
            text = Regex.Replace(text, @"IsNative=.*", @"IsNative=0");
          }
          File.WriteAllText(optionFile, text);
        }
        else
        {
          if (RusRadio.IsChecked == true || UaRadio.IsChecked == true)
          {
            File.WriteAllText(optionFile, @"IsNative=1");
          }
          else
          {
            File.WriteAllText(optionFile, @"IsNative=0");
          }
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
      }
    }
    
    /// <summary>
    /// Returns the executable path for the selected variant from the configuration, with the same
    /// priority order as MakeServer and GetPatchPath.
    /// </summary>
    private string GetCurrentGamePath()
    {
      if (LightPatch.IsChecked == true)
      {
        return _updateConfig.GameStartPathx500;
      } 
      else if (WinterPatch.IsChecked == true)
      {
        return _updateConfig.GameStartPathx20winter;
      }
      else if (Serverx40.IsChecked == true)
      {
        return _updateConfig.GameStartPathx40winter;
      }
      else
      {
         return _updateConfig.GameStartPathx20;
      }
    }
    
    /// <summary>
    /// Any exception while building the path, such as a null or malformed configured path, counts
    /// as not installed.
    /// </summary>
    private bool IsGameInstalled()
    {
      try
      {
        String gamePath = GetCurrentGamePath();
        return File.Exists(Path.Combine(SavePath, gamePath));
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Starts an update of the given type. It marks the window busy, cancels any earlier run and
    /// creates a new token source. It then swaps the chosen check button for its cancel button and
    /// runs UpdateStart on a background task.
    /// </summary>
    private void StartUpdateTask(UpdateTypes type)
    {
      IsBusy = true;
      _cts?.Cancel();
      _cts = new CancellationTokenSource();
      switch (type)
      {
        case(UpdateTypes.Quick):
          QuickCheck.Visibility = Visibility.Hidden;
          Cancel_q.Visibility = Visibility.Visible;
        break;
        case(UpdateTypes.Full):
          FullCheck.Visibility = Visibility.Hidden;
          Cancel.Visibility = Visibility.Visible;
        break;
        default:
          // Only Quick and Full are accepted; any other value throws before a task or URL is
          // created.
          throw new ArgumentOutOfRangeException(nameof(type), type, null);
      }
      // Both URLs are read from the radio buttons here, on the UI thread, because the background
      // task must not touch controls.
      var patchUrl = GetPatchPath();
      var alt = GetAltPatchPath();
      var token = _cts.Token;
      Task.Factory
          .StartNew(() => UpdateStart(type,patchUrl,alt, token), token)
          .ContinueWith(UpdateEnd, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Maps the selected variant to its primary patch URL; Path.Combine with a single argument
    /// returns it unchanged.
    /// </summary>
    public string GetPatchPath()
    {
      if (LightPatch.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx500);
      }
      else if(WinterPatch.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx20_winter);
      }
      else if (Serverx40.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx40_winter);
      }
      else
      {
        return Path.Combine(_updateConfig.PatchPathx20);
      }

    }
    /// <summary>
    /// Same mapping as GetPatchPath but to the mirror URLs used when the primary fails.
    /// </summary>
    public string GetAltPatchPath()
    {
      if (LightPatch.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx500Mirror);
      }
      else if(WinterPatch.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx20_winterMirror);
      }
      else if (Serverx40.IsChecked == true)
      {
        return Path.Combine(_updateConfig.PatchPathx40_winterMirror);
      }
      else
      {
        return Path.Combine(_updateConfig.PatchPathx20Mirror);
      }
    }

    private void CreatDesctopShortCut()
    {
    }

    /// <summary>
    /// Removes any "upd.exe" left in the working directory. If the configured updater version is
    /// above VERSION, for example 33 against 32, it announces the update and downloads "upd.exe".
    /// It then starts it with three quoted arguments and shuts this app down. Every error is
    /// swallowed, so a failed self-update leaves the launcher running.
    /// </summary>
    private void SelfUpdate()
    {
      try
      {
        string upd = "upd.exe";
        if (File.Exists(upd)) File.Delete(upd);
        if (_updateConfig.UpdaterVersion > VERSION)
        {
          MessageBox.Show(_selfUpdateStr.GetLocStr);
          if (DownloadFile(_updateConfig.SelfUpdatePath, upd))
          {
            string resource = System.Windows.Application.ResourceAssembly.GetName().Name + ".exe";
            string file = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            // The arguments are the self-update source path, the resource assembly name with
            // ".exe" added, and the file name of the running executable.
            Process.Start(upd, "\"" + _updateConfig.SelfUpdatePath + "\" \"" + resource + "\" \"" + file + "\"");
            System.Windows.Application.Current.Shutdown();
          }
          else
          {
            MessageBox.Show("upd not found, self update canceled");
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Status texts passed to LocString in the order Russian, English, Ukrainian, Spanish, the same
    /// order the per-file messages above use.
    /// </summary>
    private Localization.LocString _startText = new LocString("Готов к работе","Ready to work","Готовий до роботи", "Listo para trabajar");
    private Localization.LocString _initText = new LocString("Инициализация","Initialization","Ініціалізація", "Inicialización");
    private Localization.LocString _cancelText = new LocString("Отменено пользователем","Cancel by user","Скасування користувачем", "Cancelado por el usuario");
    private Localization.LocString _getUpdateInfo = new LocString("Получение информации о обновлении","Get update information","Отримати інформацію про оновлення", "Obtener información de actualización");
    private Localization.LocString _createFolders = new LocString("Создание папок","Creating folders","Створення папок", "Creando carpetas");
    private Localization.LocString _updateSuccess = new LocString("Обновление успешно завершено","Update success","Оновлення успішне", "Actualización completada con éxito");
    private Localization.LocString _updateError = new LocString("Во время обновления произошли ошибки","Update error","Помилка оновлення", "Error durante la actualización");
    private Localization.LocString _checkFiles = new LocString("Проверка файлов для обновления","Check files for update","Перевірте файли на оновлення", "Verificar archivos para actualización");
    private Localization.LocString _selfUpdateStr = new LocString("Доступна новая версия апдейтера","New version of updater is available","Доступна нова версія апдейтера", "Nueva versión del actualizador disponible");
    /// <summary>
    /// Configuration is fetched from this link first and from SECOND_LINK if that fails.
    /// </summary>
    private string FIRST_LINK = "http://updates.example/updtr1/";
    /// <summary>
    /// Update replaces this with the patch URL that answered, so download paths follow the source
    /// in use.
    /// </summary>
    private string _updateUrl = "http://updates.example/updtr1/";
    private const string SECOND_LINK = "http://mirror-updates.example/updtr1/";
    /// <summary>
    /// An empty saved setting falls back to the application's base directory.
    /// </summary>
    private string _savePath = string.IsNullOrEmpty(Properties.Settings.Default.SavePath) ? AppDomain.CurrentDomain.BaseDirectory : Properties.Settings.Default.SavePath;
    private bool _isBusy = false;
    System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();
    private readonly UpdateConfig _updateConfig = new UpdateConfig();
    private Localization.LocString _info;
    private Localization.LocString _downloadInfo;
    private string _downloadSpeed;
    private string _remainingMegabytes;
    /// <summary>
    /// Compared with UpdaterVersion from the remote configuration to decide whether to self-update.
    /// </summary>
    private const int VERSION = 32;

    public MainWindow()
      {
        // Registered before InitializeComponent, because the window's markup needs the tray-icon
        // library that the resolver loads from resources.
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        InitializeComponent();
        ServicePointManager.Expect100Continue = true;
        // Every later web request in the process is limited to TLS 1.2.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      //Get Update Configuration file
      _updateConfig = GetUpdateConfig();
        Title = _updateConfig.UpdaterTitle;
        // SetFirstLoc picks and saves a language on first run, so SetLanguage can then tick the
        // matching radio button.
        SetFirstLoc();
        SetLanguage();
        //Create Hardcoded Commands
        CreateCommands();
        //Set Datacontext to this window
        DataContext = this;
        //Set Default Information Text
        Info = _startText;
      // Устанавливаем патч из сохраненных настроек
      var patchType = Properties.Settings.Default.PatchType;
      // Saved indexes 0, 1 and 3 select their variant directly; any other value selects Winter,
      // and a value other than 2 is corrected to 2 and saved.
      if (patchType == 0)
      {
        LightPatch.IsChecked = true;
        RegularPatch.IsChecked = false;
        WinterPatch.IsChecked = false;
        Serverx40.IsChecked = false;
      }
      else if (patchType == 1)
      {
        LightPatch.IsChecked = false;
        RegularPatch.IsChecked = true;
        WinterPatch.IsChecked = false;
        Serverx40.IsChecked = false;
      }
      else if (patchType == 3)
      {
        LightPatch.IsChecked = false;
        RegularPatch.IsChecked = false;
        WinterPatch.IsChecked = false;
        Serverx40.IsChecked = true;
      }
      else
      {
        LightPatch.IsChecked = false;
        RegularPatch.IsChecked = false;
        WinterPatch.IsChecked = true;
        Serverx40.IsChecked = false;
        if (patchType != 2)
        {
          Updater.Properties.Settings.Default.PatchType = 2;
          Updater.Properties.Settings.Default.Save();
        }
      }
      // Handlers are attached after the initial selection, so setting IsChecked above does not
      // trigger a button-text refresh per assignment; one refresh runs at the end instead.
      LightPatch.Checked += PatchRadioButton_Checked;
      RegularPatch.Checked += PatchRadioButton_Checked;
      WinterPatch.Checked += PatchRadioButton_Checked;
      Serverx40.Checked += PatchRadioButton_Checked;
      
      // Загружаем названия патчей из конфига
      if (!string.IsNullOrWhiteSpace(_updateConfig.Server_1_Name))
        LightPatch.Content = _updateConfig.Server_1_Name;
      if (!string.IsNullOrWhiteSpace(_updateConfig.Server_2_Name))
        RegularPatch.Content = _updateConfig.Server_2_Name;
      if (!string.IsNullOrWhiteSpace(_updateConfig.Server_3_Name))
        WinterPatch.Content = _updateConfig.Server_3_Name;
      if (!string.IsNullOrWhiteSpace(_updateConfig.Server_4_Name))
        Serverx40.Content = _updateConfig.Server_4_Name;
      
      // Устанавливаем текст кнопки полной проверки в зависимости от наличия игры
      UpdateFullCheckButtonText();
    }

    /// <summary>
    /// Loads the configuration from the first link, then the second. If the mirror answers,
    /// _updateUrl points to it. If both fail, a message is shown and the process exits with code 0.
    /// </summary>
    private UpdateConfig GetUpdateConfig()
    {
      try
      {
        return DownloadUtills.GetUpdateConfig(FIRST_LINK);
      }
      catch(Exception e)
      {
        try
        {
          var mirrorUpdateConfig = DownloadUtills.GetUpdateConfig(SECOND_LINK);
          _updateUrl = SECOND_LINK;
          return mirrorUpdateConfig;
        }
        catch (Exception)
        {
          MessageBox.Show("Config not found, stop working.... " + Environment.NewLine + " [" + e.Message + "]");
          Environment.Exit(0);
        }
      }
        // The language requires a return on every path, and Environment.Exit is not seen as ending
        // the method, so this fallback follows.
        return new UpdateConfig();
    }



    private void SetFirstLoc()
    {
      // A stored value of -1 means no language was chosen yet. Russian culture maps to Russian,
      // the listed Spanish cultures to Spanish and every other culture, Ukrainian included, to
      // English.
      if (Properties.Settings.Default.Lang == -1)
      {
        var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
        switch (cultureInfo.ToString())
        {
          case "ru-RU":
            Properties.Settings.Default.Lang = (int)Localization.Languages.Rus;
            break;
          case "es-ES": // Spain
          case "es-MX": // Mexico
          case "es-AR": // Argentina
          case "es-CO": // Colombia
          case "es-CL": // Chile
          case "es-PE": // Peru
          case "es-VE": // Venezuela
          case "es-EC": // Ecuador
          case "es-GT": // Guatemala
          case "es-CU": // Cuba
          case "es-BO": // Bolivia
          case "es-DO": // Dominican Republic
          case "es-HN": // Honduras
          case "es-PY": // Paraguay
          case "es-SV": // El Salvador
          case "es-NI": // Nicaragua
          case "es-CR": // Costa Rica
          case "es-PA": // Panama
          case "es-UY": // Uruguay
          case "es-PR": // Puerto Rico
            Properties.Settings.Default.Lang = (int)Localization.Languages.Es;
            break;
          default:
            Properties.Settings.Default.Lang = (int)Localization.Languages.Eng;
            break;
        }
        Properties.Settings.Default.Save();
      }
      // The chosen language becomes the global one that LocString values read.
      Localization.LangInfo.Lang = (Localization.Languages)Properties.Settings.Default.Lang;
    }

    private void SetLanguage()
    {
      // Ticks the radio button for the stored language; an unknown value falls back to Russian.
      switch ((Localization.Languages)Properties.Settings.Default.Lang)
      {
        case Localization.Languages.Rus:
          RusRadio.IsChecked = true;
          EngRadio.IsChecked = false;
          UaRadio.IsChecked = false;
          EsRadio.IsChecked = false;
          break;
        case Localization.Languages.Eng:
          RusRadio.IsChecked = false;
          EngRadio.IsChecked = true;
          UaRadio.IsChecked = false;
          EsRadio.IsChecked = false;
          break;
        case Localization.Languages.Ua:
          RusRadio.IsChecked = false;
          EngRadio.IsChecked = false;
          UaRadio.IsChecked = true;
          EsRadio.IsChecked = false;
          break;
        case Localization.Languages.Es:
          RusRadio.IsChecked = false;
          EngRadio.IsChecked = false;
          UaRadio.IsChecked = false;
          EsRadio.IsChecked = true;
          break;
        default:
          RusRadio.IsChecked = true;
          EngRadio.IsChecked = false;
          UaRadio.IsChecked = false;
          EsRadio.IsChecked = false;
          break;
      }
    }

    /// <summary>
    /// Switches the interface to Russian. It stores the choice, re-raises Info so the bound status
    /// line is re-rendered and relabels the buttons and tray menu. It then loads the Russian
    /// titles, descriptions and server names. A blank localized server name falls back to the base
    /// name from the configuration.
    /// </summary>
    private void radioButton_RUS_Checked(object sender, RoutedEventArgs e)
    {
      // The choice is only written to the settings object; it reaches disk when a later call saves
      // settings, such as exit, game start or a folder change.
      Properties.Settings.Default.Lang = (int)Localization.Languages.Rus;
      Localization.LangInfo.Lang = Localization.Languages.Rus;
      OnPropertyChanged("Info");
      Cancel_q.Content = "ОТМЕНА";
      Cancel.Content = "ОТМЕНА";
      TrayQC.Header = "ПРОВЕРИТЬ";
      TrayFC.Header = "ОБНОВИТЬ";
      TrayStart.Header = "Старт";
      TrayExit.Header = "Выход";
      StartButton.Content = "НАЧАТЬ ИГРУ";
      QuickCheck.Content = "ОБНОВИТЬ";
      Site.Content = "САЙТ";
      Forum.Content = "ФОРУМ";
      Donate.Content = "ПОЖЕРТВОВАНИЯ";
      Reg.Content = "АККАУНТ";
      Supp.Content = "Поддержка";
      LangTitle.Text = "ВЫБЕРИ ЯЗЫК";
      StartButton.Content = "НАЧАТЬ ИГРУ";
      QuickCheck.Content = "ОБНОВИТЬ";
      UpdateFullCheckButtonText();
      Cabinet.Content = "ЛИЧНЫЙ КАБИНЕТ";
      Support.Content = "ПОДДЕРЖКА";
      Radio.Content = "РАДИО";
      Forum.Content = "ФОРУМ";
      Donate.Content = "ПОПОЛНИТЬ БАЛАНС";

      Title1.Text = _updateConfig.Title1Ru;
      Title2.Text = _updateConfig.Title2Ru;
      BodyT.Text = _updateConfig.BodyRu;
      DescServer1.Text = _updateConfig.Desc_Server_1_ru;
      DescServer2.Text = _updateConfig.Desc_Server_2_ru;
      DescServer3.Text = _updateConfig.Desc_Server_3_ru;
      DescServer4.Text = _updateConfig.Desc_Server_4_ru;
      
      // Обновляем названия патчей
      LightPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_1_ru) ? _updateConfig.Server_1_Name : _updateConfig.Name_Server_1_ru;
      RegularPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_2_ru) ? _updateConfig.Server_2_Name : _updateConfig.Name_Server_2_ru;
      WinterPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_3_ru) ? _updateConfig.Server_3_Name : _updateConfig.Name_Server_3_ru;
      Serverx40.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_4_ru) ? _updateConfig.Server_4_Name : _updateConfig.Name_Server_4_ru;
      
      // The Russian layout shows BackGround, and every other language shows BackGroundEng.
      BackGround.Visibility = Visibility.Visible;
      BackGroundEng.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Switches the interface to English in the same steps as the Russian handler, using the
    /// English titles, descriptions and server names.
    /// </summary>
    private void radioButton_ENG_Checked(object sender, RoutedEventArgs e)
    {
      Properties.Settings.Default.Lang = (int)Localization.Languages.Eng;
      Localization.LangInfo.Lang = Localization.Languages.Eng;
      OnPropertyChanged("Info");
      Cancel.Content = "CANCEL";
      Cancel_q.Content = "CANCEL";
      TrayQC.Header = "Fast check".ToUpperInvariant();
      TrayFC.Header = "Full check".ToUpperInvariant();
      TrayStart.Header = "Start";
      TrayExit.Header = "Exit";
      StartButton.Content = "START GAME";
      QuickCheck.Content = "Fast check".ToUpperInvariant();
      Site.Content = "HOME";
      Forum.Content = "FORUM";
      Donate.Content = "DONATIONS";
      Reg.Content = "ACCOUNT";
      Supp.Content = "Support";
      LangTitle.Text = "CHOOSE LANGUAGE";
      StartButton.Content = "START GAME";
      QuickCheck.Content = "QUICK CHECK";
      UpdateFullCheckButtonText();
      Cabinet.Content = "PERSONAL CABINET";
      Support.Content = "SUPPORT";
      Radio.Content = "RADIO";
      Forum.Content = "FORUM";
      Donate.Content = "DONATIONS";



      Title1.Text = _updateConfig.Title1En;
      Title2.Text = _updateConfig.Title2En;
      BodyT.Text = _updateConfig.BodyEn;
      DescServer1.Text = _updateConfig.Desc_Server_1_en;
      DescServer2.Text = _updateConfig.Desc_Server_2_en;
      DescServer3.Text = _updateConfig.Desc_Server_3_en;
      DescServer4.Text = _updateConfig.Desc_Server_4_en;
      
      // Обновляем названия патчей
      LightPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_1_en) ? _updateConfig.Server_1_Name : _updateConfig.Name_Server_1_en;
      RegularPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_2_en) ? _updateConfig.Server_2_Name : _updateConfig.Name_Server_2_en;
      WinterPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_3_en) ? _updateConfig.Server_3_Name : _updateConfig.Name_Server_3_en;
      Serverx40.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_4_en) ? _updateConfig.Server_4_Name : _updateConfig.Name_Server_4_en;
      
      BackGround.Visibility = Visibility.Hidden;
      BackGroundEng.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Switches the interface to Ukrainian. The titles and body use the English configuration
    /// texts, while descriptions and server names use the Ukrainian ones, falling back to base
    /// names.
    /// </summary>
    private void radioButton_Ua_Checked(object sender, RoutedEventArgs e)
    {
      Properties.Settings.Default.Lang = (int)Localization.Languages.Ua;
      Localization.LangInfo.Lang = Localization.Languages.Ua;
      OnPropertyChanged("Info");
      Cancel.Content = "СКАСУВАТИ";
      Cancel_q.Content = "СКАСУВАТИ";
      TrayQC.Header = "Швидка перевірка".ToUpperInvariant();
      TrayFC.Header = "Повна перевірка".ToUpperInvariant();
      TrayStart.Header = "Пуск";
      TrayExit.Header = "Вийти";
      StartButton.Content = "ПОЧАТИ ГРУ";
      QuickCheck.Content = "Швидка перевірка".ToUpperInvariant();
      Site.Content = "HOME";
      Forum.Content = "ФОРУМ";
      Donate.Content = "ПОЖЕРТВУВАННЯ";
      Reg.Content = "ОБЛІКОВИЙ ЗАПИС";
      Supp.Content = "Підтримка";
      LangTitle.Text = "ВИБЕРІТЬ МОВУ";
      StartButton.Content = "ПОЧАТИ ГРУ";
      QuickCheck.Content = "ШВИДКА ПЕРЕВІРКА";
      UpdateFullCheckButtonText();
      Cabinet.Content = "ОСОБИСТИЙ КАБІНЕТ";
      Support.Content = "ПІДТРИМКА";
      Radio.Content = "РАДІО";
      Forum.Content = "ФОРУМ";
      Donate.Content = "ПОПОВНИТИ БАЛАНС";

      Title1.Text = _updateConfig.Title1En;
      Title2.Text = _updateConfig.Title2En;
      BodyT.Text = _updateConfig.BodyEn;
      DescServer1.Text = _updateConfig.Desc_Server_1_uk;
      DescServer2.Text = _updateConfig.Desc_Server_2_uk;
      DescServer3.Text = _updateConfig.Desc_Server_3_uk;
      DescServer4.Text = _updateConfig.Desc_Server_4_uk;
      
      // Обновляем названия патчей
      LightPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_1_uk) ? _updateConfig.Server_1_Name : _updateConfig.Name_Server_1_uk;
      RegularPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_2_uk) ? _updateConfig.Server_2_Name : _updateConfig.Name_Server_2_uk;
      WinterPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_3_uk) ? _updateConfig.Server_3_Name : _updateConfig.Name_Server_3_uk;
      Serverx40.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_4_uk) ? _updateConfig.Server_4_Name : _updateConfig.Name_Server_4_uk;
      
      BackGround.Visibility = Visibility.Hidden;
      BackGroundEng.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Switches the interface to Spanish. Titles and body use the English texts. Descriptions fall
    /// back to English when the Spanish one is blank. Server names try Spanish, then English, then
    /// the base name.
    /// </summary>
    private void radioButton_ES_Checked(object sender, RoutedEventArgs e)
    {
      Properties.Settings.Default.Lang = (int)Localization.Languages.Es;
      Localization.LangInfo.Lang = Localization.Languages.Es;
      OnPropertyChanged("Info");
      Cancel.Content = "CANCELAR";
      Cancel_q.Content = "CANCELAR";
      TrayQC.Header = "Verificación rápida".ToUpperInvariant();
      TrayFC.Header = "Verificación completa".ToUpperInvariant();
      TrayStart.Header = "Iniciar";
      TrayExit.Header = "Salir";
      StartButton.Content = "INICIAR JUEGO";
      QuickCheck.Content = "VERIFICACIÓN RÁPIDA";
      Site.Content = "INICIO";
      Forum.Content = "FORO";
      Donate.Content = "DONACIONES";
      Reg.Content = "CUENTA";
      Supp.Content = "Soporte";
      LangTitle.Text = "ELEGIR IDIOMA";
      StartButton.Content = "INICIAR JUEGO";
      QuickCheck.Content = "VERIFICACIÓN RÁPIDA";
      UpdateFullCheckButtonText();
      Cabinet.Content = "CUENTA PERSONAL";
      Support.Content = "SOPORTE";
      Radio.Content = "RADIO";
      Forum.Content = "FORO";
      Donate.Content = "RECARGAR SALDO";

      Title1.Text = _updateConfig.Title1En;
      Title2.Text = _updateConfig.Title2En;
      BodyT.Text = _updateConfig.BodyEn;
      DescServer1.Text = string.IsNullOrWhiteSpace(_updateConfig.Desc_Server_1_es) ? _updateConfig.Desc_Server_1_en : _updateConfig.Desc_Server_1_es;
      DescServer2.Text = string.IsNullOrWhiteSpace(_updateConfig.Desc_Server_2_es) ? _updateConfig.Desc_Server_2_en : _updateConfig.Desc_Server_2_es;
      DescServer3.Text = string.IsNullOrWhiteSpace(_updateConfig.Desc_Server_3_es) ? _updateConfig.Desc_Server_3_en : _updateConfig.Desc_Server_3_es;
      DescServer4.Text = string.IsNullOrWhiteSpace(_updateConfig.Desc_Server_4_es) ? _updateConfig.Desc_Server_4_en : _updateConfig.Desc_Server_4_es;
      
      // Обновляем названия патчей
      LightPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_1_es) ? (string.IsNullOrWhiteSpace(_updateConfig.Name_Server_1_en) ? _updateConfig.Server_1_Name : _updateConfig.Name_Server_1_en) : _updateConfig.Name_Server_1_es;
      RegularPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_2_es) ? (string.IsNullOrWhiteSpace(_updateConfig.Name_Server_2_en) ? _updateConfig.Server_2_Name : _updateConfig.Name_Server_2_en) : _updateConfig.Name_Server_2_es;
      WinterPatch.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_3_es) ? (string.IsNullOrWhiteSpace(_updateConfig.Name_Server_3_en) ? _updateConfig.Server_3_Name : _updateConfig.Name_Server_3_en) : _updateConfig.Name_Server_3_es;
      Serverx40.Content = string.IsNullOrWhiteSpace(_updateConfig.Name_Server_4_es) ? (string.IsNullOrWhiteSpace(_updateConfig.Name_Server_4_en) ? _updateConfig.Server_4_Name : _updateConfig.Name_Server_4_en) : _updateConfig.Name_Server_4_es;
      
      BackGround.Visibility = Visibility.Hidden;
      BackGroundEng.Visibility = Visibility.Visible;
    }


    /// <summary>
    /// Current status line. Its setter raises the change event, so it must run on the UI thread or
    /// through the dispatcher, as the workers do. Each new value is also written to the debug
    /// output in the current language.
    /// </summary>
    public Localization.LocString Info
    {
      get
      {
        return _info;
      }

      set
      {
        _info = value;
        Debug.WriteLine(_info?.GetLocStr);
        OnPropertyChanged("Info");
      }
    }

    /// <summary>
    /// Speed label set by the download timer through the dispatcher; empty when no transfer runs.
    /// </summary>
    public string DownloadSpeed
    {
      get => _downloadSpeed;
      set
      {
        _downloadSpeed = value;
        OnPropertyChanged(nameof(DownloadSpeed));
      }
    }

    /// <summary>
    /// "done / total" label in MiB, updated at the start of a run and after each verified file.
    /// </summary>
    public string RemainingMegabytes
    {
      get => _remainingMegabytes;
      set
      {
        _remainingMegabytes = value;
        OnPropertyChanged(nameof(RemainingMegabytes));
      }
    }

    /// <summary>
    /// Per-file download status; null hides it between files and after a cancel.
    /// </summary>
    public Localization.LocString DownloadInfo
    {
      get
      {
        return _downloadInfo;
      }

      set
      {
        _downloadInfo = value;
        Debug.WriteLine(_downloadInfo?.GetLocStr);
        OnPropertyChanged("DownloadInfo");
      }
    }
    /// <summary>
    /// All progress values start at 100, so the bars show full before the first update.
    /// </summary>
    private double _progressFull = 100;
    public double ProgressFull
    {
      get
      {
        return _progressFull;
      }

      set
      {
        _progressFull = value;
        OnPropertyChanged("ProgressFull");
      }
    }

    private double _progressFile = 100;
    public double ProgressFile
    {
      get
      {
        return _progressFile;
      }

      set
      {
        _progressFile = value;
        OnPropertyChanged("ProgressFile");
      }
    }

    private double _maxProgressFile = 100;
    public double MaxProgressFile
    {
      get
      {
        return _maxProgressFile;
      }

      set
      {
        _maxProgressFile = value;
        OnPropertyChanged("MaxProgressFile");
      }
    }

    private double _maxProgressFull = 100;
    public double MaxProgressFull
    {
      get
      {
        return _maxProgressFull;
      }

      set
      {
        _maxProgressFull = value;
        OnPropertyChanged("MaxProgressFull");
      }
    }

    /// <summary>
    /// Runs after the window is first drawn. The self-update check goes first, since it may shut
    /// the app down; an automatic quick check starts only if the configuration sets StartCheck.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      SelfUpdate();
      if (_updateConfig.StartCheck) StartUpdateTask(UpdateTypes.Quick);
    }

    /// <summary>
    /// Each link handler passes the configured link to Process.Start, which opens it through the
    /// shell.
    /// </summary>
    private void Site_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.SiteLink);
    }

    private void Forum_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.ForumLink);
    }

    private void Donate_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.DonationLink);
    }
    private void Supp_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.SupportLink);
    }
    #region
    private void FileButton_Click(object sender, RoutedEventArgs e)
    {
      ChooseFolder();
    }
    /// <summary>
    /// Opens a folder dialog starting at the current install folder. On OK it stores the choice in
    /// settings and in the bound property, then saves settings.
    /// </summary>
    private void ChooseFolder()
    {
      FolderBrowserDialog dialog = new FolderBrowserDialog();
      dialog.SelectedPath = SavePath;
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        Properties.Settings.Default.SavePath = dialog.SelectedPath;
        SavePath = dialog.SelectedPath;
        Properties.Settings.Default.Save();
      }
    }
    private void Telegr_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.TelegramLink);
    }
    private void Reg_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.CabinetLink);
    }
    #endregion
    /// <summary>
    /// Opens the link stored in YouTubeLink.
    /// </summary>
    private void vk_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.YouTubeLink);
    }
    private void fb_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.FBLink);
    }
    private void tg_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.TelegramLink);
    }
    private void dis_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.DiscordLink);
    }
    private void Support_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.SupportLink);
    }
    private void Radio_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(_updateConfig.RadioLink);
    }

    /// <summary>
    /// The full-check button offers an update when the selected variant's executable exists under
    /// SavePath and a game download otherwise, in the current language; unknown languages get
    /// English.
    /// </summary>
    private void UpdateFullCheckButtonText()
    {
      var gameInstalled = IsGameInstalled();
      
      switch (Localization.LangInfo.Lang)
      {
        case Localization.Languages.Rus:
          FullCheck.Content = gameInstalled ? "ПОЛНОЕ ОБНОВЛЕНИЕ" : "СКАЧАТЬ ИГРУ";
          break;
        case Localization.Languages.Eng:
          FullCheck.Content = gameInstalled ? "FULL UPDATE" : "DOWNLOAD GAME";
          break;
        case Localization.Languages.Ua:
          FullCheck.Content = gameInstalled ? "ПОВНЕ ОНОВЛЕННЯ" : "ЗАВАНТАЖИТИ ГРУ";
          break;
        case Localization.Languages.Es:
          FullCheck.Content = gameInstalled ? "ACTUALIZACIÓN COMPLETA" : "DESCARGAR JUEGO";
          break;
        default:
          FullCheck.Content = gameInstalled ? "FULL UPDATE" : "DOWNLOAD GAME";
          break;
      }
    }

    /// <summary>
    /// Shared by all four variant buttons, since switching variants can change whether the game
    /// counts as installed.
    /// </summary>
    private void PatchRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      UpdateFullCheckButtonText();
    }

    /// <summary>
    /// Shows the given percentage rounded to a whole number in a tray balloon, for example 49.6 as
    /// "50%".
    /// </summary>
    private void ShowStandardBalloon(double proc)
    {
      string title = "Progress";
      string content = $"{proc:0}%";
      TaskBarIco.ShowBalloonTip(title, content, BalloonIcon.Info);
    }
  }
}
