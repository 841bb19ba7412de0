/*
 * Base class that raises PropertyChanged from either a name string or a lambda naming a member.
 * PrinterParameter and ParameterDictionary pass parameter keys rather than C# property names as
 * that name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BrivaVo.Common.Utility
{
    /// <summary>
    /// 通知操作を行えるオブジェクトクラス
    /// </summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更を通知する。
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        /// <typeparam name="T">型</typeparam>
        /// <param name="propertyName">プロパティ名</param>
        /// <exception cref="ArgumentException">不正なパラメータ</exception>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            // With no handlers the expression is never inspected, so an unsupported lambda only
            // throws while someone is listening.
            if (this.PropertyChanged == null)
                return;
            
            // Only a lambda whose body is a plain member access, such as () => Nickname, is
            // accepted.
            var memberExp = (propertyName.Body as MemberExpression) ?? throw new ArgumentException("invalid argument");

            this.PropertyChanged(this, new PropertyChangedEventArgs(memberExp.Member.Name));
        }
    }
}
