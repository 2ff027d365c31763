/*
 * Runs a batch of transfers as one TaskBase task. On the first start it expands the configured
 * paths through a TransferPathsCreatorBase, creates one TransferTask per resulting path, sums the
 * source file sizes and wraps the tasks in a TaskGroup with the given runCount. Later starts reuse
 * that group. The group's Finished, Faulted and Progress events drive this task's finish, fault
 * and progress, and each start phase is mirrored into StatusInfo. Pausing cancels the start work,
 * waits for it to end, and then pauses the group.
 */
using Lib.Base;
using Lib.Log;
using Lib.Task;
using System;
using System.Text;
using System.Threading;

namespace Lib.Transfer
{
  public class MergeTask : TaskBase, IProgress
  {
    public event EventHandler<EventArgsT<MergeTaskStatusInfo>> MergeTaskStatusInfoChanged;

    private const string LogName = "MergeTask";
    private readonly LogWrapper _log;
    public TransferPaths TransferPaths { get; private set; }
    private readonly int _runCount;
    /// <summary>
    /// A new source is created on each start; pausing cancels it, which stops path expansion, size
    /// summing and the group start.
    /// </summary>
    private CancellationTokenSource _csc;
    public event EventHandler<ProgressEventArgs> Progress;
    public long TotalSize => _tg.TotalSize;
    public event EventHandler ChildTasksCreated;
    private TaskGroup<TransferTask> _tg;
    public System.Collections.Generic.List<TransferTask> Tasks => this._tg.Tasks;

    public LogWrapper Logs => this._log;
    private System.Threading.Tasks.Task _startTask = null;
    private TransferPathsCreatorBase _transferPathsCreator = null;
    private readonly Dispatcher _dispatcher;


    /// <summary>
    /// Without a custom creator, the given paths are used unchanged.
    /// </summary>
    public MergeTask(Dispatcher dispatcher, TransferPaths paths, int runCount = 1)
        :
        this(dispatcher, new DefaultTransferPathsCreator(paths), runCount)
    {

    }

    public MergeTaskStatusInfo StatusInfo { get; private set; } = new MergeTaskStatusInfo();

    public MergeTask(Dispatcher dispatcher, TransferPathsCreatorBase transferPathsCreator, int runCount = 1)
    {
      _log = new LogWrapper(LogName, false, "[MT] ");
      _log.Info($"MergeTask Created, ");

      _dispatcher = dispatcher;
      _runCount = runCount;

      StatusInfo.PropertyChanged += StatusInfo_PropertyChanged;

      _transferPathsCreator = transferPathsCreator;

      this.Pausing += MergeTask_Pausing;
      this.Starting += MergeTask_Starting;
      this.StatusChanged += MergeTask_StatusChanged;
    }

    /// <summary>
    /// Succeeds only while the task can be prepared for starting. It clears the group and the
    /// paths, so the next start rebuilds everything from the new creator.
    /// </summary>
    public bool TryReset(TransferPathsCreatorBase transferPathsCreator)
    {
      if (!CanPrepareToStarting)
      {
        return false;
      }
      this._tg = null;
      this._transferPathsCreator = transferPathsCreator;
      this.TransferPaths = null;
      this.initChildTasksOk = false;
      return true;
    }

    private void StatusInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      OnPropertyChanged(nameof(this.StatusInfo));
      this.OnMergeTaskStatusInfoChanged(new EventArgsT<MergeTaskStatusInfo>(StatusInfo));
    }

    private void MergeTask_StatusChanged(object sender, StatusChangedEventArgs e)
    {
      _log.Info($"{e.OldStatus} => {e.NewStatus}");
      StatusInfo.TaskStatus = e.NewStatus;
    }
    /// <summary>
    /// Joins every faulted child's last error message into one exception, e.g. "timeout; refused;
    /// ", and faults this task with it.
    /// </summary>
    private async void TgFaulted(object sender, ListEventArgs<TransferTask> e)
    {
      StringBuilder sb = new StringBuilder();
      foreach (var item in e.Items)
      {
        sb.Append($"{item.LastException.Message}; ");
      }
      _log.Info($"TgFaulted, msg:{sb}");

      await base.FaultAsync(new Exception(sb.ToString()));
      _log.Info($"TgFaulted, end.");
    }

    private async void TgFinished(object sender, EventArgs e)
    {
      _log.Info($"TgFinished, start.");
      await base.FinishAsync();
      _log.Info($"TgFinished, end.");
    }

    /// <summary>
    /// Returns a completed task at once. The real start work is queued on the dispatcher, and its
    /// task is stored in _startTask so that pausing can await it. A missing creator is reported
    /// through the event args instead.
    /// </summary>
    private System.Threading.Tasks.Task MergeTask_Starting(TaskBase arg1, StaringEventArgs arg2)
    {
      _log.Info("MergeTask_Starting, start.");

      if (this._transferPathsCreator == null)
      {
        arg2.Exception = new Exception($"{nameof(this._transferPathsCreator)} is null");
        return System.Threading.Tasks.Task.CompletedTask;
      }
      _csc = new CancellationTokenSource();

      var task = this._dispatcher.BeginInvoke(async () =>
        {
          // Paths, child tasks and the group are built only once. A restart after a pause skips
          // straight to the network connection and the group start.
          if (!this.initChildTasksOk)
          {
            try
            {
              this.StatusInfo.MergeTaskStartStatus = MergeTaskStartStatus.PathsGeting;
              this.TransferPaths = await this._transferPathsCreator.Create(this._csc.Token, this._log);
            }
            catch (Exception ex)
            {
              _log.Error("MergeTask_Starting _transferPathsCreator.Create failed.", ex);
              await base.FaultAsync(ex);
              return;
            }
            this.StatusInfo.MergeTaskStartStatus = MergeTaskStartStatus.TotalSizesGeting;

            // Each child gets the position of its path in the expanded list, found with IndexOf.
            var tasks = this.TransferPaths.Paths.ConvertAll(i => new TransferTask(_dispatcher, i, LogName, TransferPaths.Paths.IndexOf(i)));

            // The summed source size is handed to the group as its initial total size.
            var initTotalSize = await GetFileTotalSizes(this._csc.Token, this.TransferPaths, this._log);
            this._tg = new TaskGroup<TransferTask>(_dispatcher, tasks, this._runCount, initTotalSize);
            this._tg.Finished += TgFinished;
            this._tg.Faulted += TgFaulted;
            this._tg.Progress += TgProgress;
            this.OnChildrenTaskCreated();
            this.initChildTasksOk = true;
          }

          try
          {
            // Runs on every start, not only the first, before the group starts.
            TransferPaths.TryNetworkConnectForNasPath();
          }
          catch (Exception ex)
          {
            _log.Error("MergeTask_Starting _transferPathsCreator.Create TryNetworkConnectForNasPath failed.", ex);
            await base.FaultAsync(ex);
            return;
          }
          // A pause that arrived during preparation leaves the group unstarted.
          if (this._csc.IsCancellationRequested)
          {
            _log.Info($"{nameof(this._csc)}.IsCancellationRequested.");
            return;
          }

          _log.Info("_tg.Start() start.");
          this.StatusInfo.MergeTaskStartStatus=MergeTaskStartStatus.ChildTaskStarting;
          await this._tg.StartAsync();
          this.StatusInfo.MergeTaskStartStatus = MergeTaskStartStatus.ChildTaskStarted;
          _log.Info("_tg.Start() end.");

        });
      this._startTask = task;
      return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Sums the sizes of source files on a thread-pool task, skipping directories. A file whose
    /// size cannot be read is logged and adds nothing, and cancellation returns the partial sum.
    /// For example, files of 100 and 250 plus one unreadable file give 350.
    /// </summary>
    private static System.Threading.Tasks.Task<long> GetFileTotalSizes(CancellationToken token, TransferPaths paths, LogWrapper log)
    {
      return System.Threading.Tasks.Task.Run(() =>
      {
        log.Info("GetFileTotalSizes, start.");
        long initTotalSize = 0;
        foreach (var item in paths.SourcePaths)
        {
          if (token.IsCancellationRequested)
          {
            log.Info("foreach, token.IsCancellationRequested, return.");
            return initTotalSize;
          }

          if (!item.IsDir)
          {
            using (var reader = item.GetGetReadSteam())
            {
              try
              {
                initTotalSize += reader.GetFileTotalSize();
              }
              catch (Exception ex)
              {
                log.Error($"Start, {nameof(GetFileTotalSizes)} failed. paths:{item}", ex);
              }
            }
          }
        }
        log.Info($"GetFileTotalSizes, end. {initTotalSize}");
        return initTotalSize;
      });
    }

    /// <summary>
    /// The order matters. Cancelling first lets the start work stop early, and awaiting it ensures
    /// the group either exists or will not be created. Only then is the group paused.
    /// </summary>
    private async System.Threading.Tasks.Task MergeTask_Pausing(TaskBase arg1, CmdEventArgs arg2)
    {
      _log.Info("MergeTask_Pausing, start.");
      this._csc?.Cancel();
      if (this._startTask != null)
      {
        _log.Info("await _startTask, start.");
        await this._startTask;
      }
      if (this._tg != null)
      {
        _log.Info("await _tg.Pause(), start.");
        await this._tg.PauseAsync();
      }

      _log.Info("MergeTask_Pausing, end.");
    }

    /// <summary>
    /// The first progress report moves the start phase to Speeding. The speed is copied into
    /// StatusInfo before the event is raised again.
    /// </summary>
    private void TgProgress(object sender, ProgressEventArgs e)
    {
      this._log.Info($"TgProgess, {e}");
      this.StatusInfo.MergeTaskStartStatus = MergeTaskStartStatus.Speeding;
      this.StatusInfo.Speed = e.Speed;
      this.OnProgress(e);
    }

    protected virtual void OnProgress(ProgressEventArgs e)
    {
      Progress?.Invoke(this, e);
    }

    protected virtual void OnChildrenTaskCreated()
    {
      ChildTasksCreated?.Invoke(this, EventArgs.Empty);
    }

    protected override void Log(string msg, Exception ex = null)
    {
      _log.Info(msg, ex);
    }

    protected virtual void OnMergeTaskStatusInfoChanged(EventArgsT<MergeTaskStatusInfo> e)
    {
      MergeTaskStatusInfoChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Set once the child tasks and the group exist; TryReset clears it.
    /// </summary>
    private bool initChildTasksOk = false;
  }
}
