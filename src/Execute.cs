/*
 * Base class for an asynchronous operation that is started through Run. Run calls Init, awaits
 * Action, stops the progress display and takes its result from Done; subclasses override these
 * hooks. On an exception it cancels and rethrows. In every case it waits for the progress display
 * to stop, disposes the token source and then calls Exit.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ObveNor
{
	public abstract class Execute
	{
		public Execute(ProgressInfo progress)
		{
			Progress = progress;
		}

		public async Task<bool> Run()
		{
			try
			{
				Success = false;
				IsRunning = true;
				cts = new CancellationTokenSource();
				Init();
				await Action();
				Progress?.Stop();
				Success = Done();
				return Success;
			}
			catch
			{
				Cancel();
				throw;
			}
			finally
			{
				if (Progress != null)
					await Progress.StopWaitAsync();
				cts?.Dispose();
				cts = null;
				IsRunning = false;
				Exit();
			}
		}

		public bool IsRunning { get; protected set; }
		public bool Success { get; protected set; }
		public ProgressInfo Progress { get; private set; }

		private CancellationTokenSource cts;

		/// <summary>
		/// Outside Run the source is null, so callers get CancellationToken.None, which never
		/// signals cancellation.
		/// </summary>
		protected CancellationToken GetCancellationToken()
		{
			return cts != null ? cts.Token : CancellationToken.None;
		}

		public virtual void Cancel()
		{
			cts?.Cancel();
		}

		protected virtual void Init()
		{
		}

		protected virtual async Task Action()
		{
			await Task.Delay(0);
		}

		protected virtual bool Done()
		{
			return true;
		}

		protected virtual void Exit()
		{
		}
	}
}
