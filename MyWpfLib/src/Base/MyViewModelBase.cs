/*
 * Base for view models: SetProperty stores the value and raises PropertyChanged with the calling
 * property's name, which CallerMemberName fills in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MyWpfLib.Base
{
    public class MyViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        ///<summary>値を設定し、呼び出し元のプロパティ名で変更を通知</summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // The event fires even when the new value equals the old one.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
