/*
 * Logging contract with a context-setting Init, four severity levels that each accept an optional
 * exception, and asynchronous disposal, plus a provider that hands out a log instance.
 */
using System;
using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Log {
	public interface ILog {
		void Init(string context);
		void Info(string message = null, Exception exception = null);
		void Warn(string message = null, Exception exception = null);
		void Error(string message = null, Exception exception = null);
		void Fatal(string message = null, Exception exception = null);
		Task Dispose();
	}


	public interface ILogInstanceProvider<out T> {
		T Get();
	}
}
