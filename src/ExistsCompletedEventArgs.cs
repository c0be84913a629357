using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public sealed class ExistsCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal ExistsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public bool ExistsResult()
    {
        base.RaiseExceptionIfNecessary();
        return (bool) this.results[0];
    }
}
