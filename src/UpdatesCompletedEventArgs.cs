using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public sealed class UpdatesCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal UpdatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public FileEntry[] UpdatesResult()
    {
        base.RaiseExceptionIfNecessary();
        return (FileEntry[]) this.results[0];
    }
}
