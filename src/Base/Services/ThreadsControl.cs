using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Tracks the UI thread's managed id so code can run work on it.
    /// </summary>
    public static class ThreadsControl
    {

        /// <summary>
        /// Id da mainThread
        /// </summary>
        public static int MainThreadId { get; private set; }

        /// <summary>
        /// Valida se a thread atual é a main ou não
        /// </summary>
        public static bool IsOnMainThread
        {
            get
            {
                // This is only meaningful after Initialize; before that MainThreadId is 0.
                return Environment.CurrentManagedThreadId == MainThreadId;
            }
        }

        /// <summary>
        /// Inicializa o objeto de controle de threads, armazenando a id da MainThread,
        /// mainThreadId = Environment.CurrentManagedThreadId depois de inicializado o app (delegate do UIApplicationMain)
        /// </summary>
        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        /// <summary>
        /// Verifica se a thread atual é a mainThread, se for executa de imediato a action recebida, caso contrário atualiza a ui 
        /// na mainThread e aguarda a action ser executada na thread da UI.
        /// </summary>
        /// <param name="a"></param>
        public static void EnsureUIThread(Action a)
        {
            if (IsOnMainThread)
                a();
            else
            {
                // The completion source carries the action's result, or its exception, back from
                // the UI thread.
                var tcs = new TaskCompletionSource<bool>();
                
                // Queues the action on the UI thread instead of running it straight away.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        a();
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });

                // Blocks this background thread until the action has run, and rethrows its
                // exception to the caller.
                tcs.Task.GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Verifica se a thread atual é a mainThread, se for executa de imediato a action recebida, caso contrário atualiza a ui 
        /// na mainThread e aguarda a action ser executada na thread da UI.
        /// </summary>
        /// <param name="a"></param>
        public async static Task<bool> EnsureUIThreadAsync(Func<Task> a)
        {
            if (IsOnMainThread)
            {
                await a();
                return true;
            }
            else
            {
                var tcs = new TaskCompletionSource<bool>();

                // The lambda is async, so SetResult runs only after the awaited action has
                // finished.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await a();
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });

                await tcs.Task;
            }
            // This always returns true; a failure shows up as an exception, never as false.
            return true;
        }
    }

}
