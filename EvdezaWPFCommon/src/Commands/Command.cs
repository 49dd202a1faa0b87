/*
 * Adapts a parameterless or typed action and optional predicate to CommandBase's object-parameter
 * delegates: a null action does nothing, a null predicate means always executable.
 */
using System;

namespace Evdeza.WPF.Common.Commands
{
    public class Command : CommandBase
    {
        public Command(Action pExecute, Func<bool> pCanExecute = null) : base(x => pExecute?.Invoke(), x => pCanExecute?.Invoke() ?? true) { }
    }

    public class Command<TParameter> : CommandBase
    {
        /// <summary>
        /// A parameter that is not a TParameter, null included, reaches both delegates as
        /// default(TParameter), so for example Command&lt;int&gt; receives 0 when given a string.
        /// </summary>
        public Command(Action<TParameter> pExecute, Func<TParameter, bool> pCanExecute = null) : base(x => pExecute?.Invoke(x is TParameter tParameter ? tParameter : default), x => pCanExecute?.Invoke(x is TParameter tParameter ? tParameter : default) ?? true) { }
    }
}
