/*
 * Passes any exception straight to MessageExceptionForm.Show, behind an interface that consumers
 * depend on instead of the form.
 */
using System;
using Nampula.UI;

namespace GaldeZa.Bpe.UI.Utilitarios
{
    public interface IMsgException
    {
        void Show(Exception exception);
    }

    public class MsgException : IMsgException
    {
        public void Show(Exception exception)
        {
            MessageExceptionForm.Show(exception);
        }
    }
}
