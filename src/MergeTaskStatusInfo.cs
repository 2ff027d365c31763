/*
 * Holds the observable state of a MergeTask: its general TaskStatus, its start phase and its
 * speed. It raises PropertyChanged for each change. MergeTaskStatus is derived from the other
 * values, so every setter also signals it.
 */
using Lib.Task;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lib.Transfer
{
  public class MergeTaskStatusInfo : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    private TaskStatus _taskStatus;
    private int _speed = 0;
    private MergeTaskStartStatus _mergeTaskStartStatus;

    public TaskStatus TaskStatus
    {
      get { return _taskStatus; }
      set
      {
        _taskStatus = value;
        OnPropertyChanged(nameof(TaskStatus));
        OnPropertyChanged(nameof(MergeTaskStatus));
      }
    }
    /// <summary>
    /// While Starting, the start phase decides the value; for example, Starting with
    /// TotalSizesGeting gives TotalSizesGeting. Otherwise TaskStatus is cast by its numeric value,
    /// so both enums must use matching numbers for those states.
    /// </summary>
    public MergeTaskStatus MergeTaskStatus
    {
      get
      {
        if (this.TaskStatus == TaskStatus.Starting)
        {
          switch (MergeTaskStartStatus)
          {
            case MergeTaskStartStatus.PathsGeting:
              return MergeTaskStatus.PathsGeting;
            case MergeTaskStartStatus.TotalSizesGeting:
              return MergeTaskStatus.TotalSizesGeting;
            case MergeTaskStartStatus.ChildTaskStarting:
              return MergeTaskStatus.ChildTaskStarting;
            case MergeTaskStartStatus.ChildTaskStarted:
              return MergeTaskStatus.ChildTaskStarted;
            case MergeTaskStartStatus.Speeding:
              return MergeTaskStatus.Speeding;
            default:
              // Any other start phase value throws.
              throw new ArgumentOutOfRangeException();
          }
        }

        return (MergeTaskStatus)TaskStatus;
      }
    }
    /// <summary>
    /// Every assignment raises change events, even when the speed is unchanged.
    /// </summary>
    public int Speed
    {
      get { return _speed; }
      set
      {
        _speed = value;
        OnPropertyChanged(nameof(Speed));
        OnPropertyChanged(nameof(MergeTaskStatus));
      }
    }

    public MergeTaskStartStatus MergeTaskStartStatus
    {
      get { return _mergeTaskStartStatus; }
      // Unlike the other setters, assigning the same value raises no events.
      set
      {
        if (_mergeTaskStartStatus == value)
        {
          return;
        }
        _mergeTaskStartStatus = value;

        OnPropertyChanged(nameof(MergeTaskStartStatus));
        OnPropertyChanged(nameof(MergeTaskStatus));
      }
    }
  }
}
