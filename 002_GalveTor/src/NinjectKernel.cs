/*
 * Holds one lazily created, thread-safe Ninject StandardKernel for the whole process, reached
 * through Instance.
 */
using System;
using Ninject;

namespace GalveTor {
	/// <summary>
	/// Singleton class.
	/// </summary>
	public sealed class NinjectKernel {
		private static readonly Lazy<NinjectKernel> lazy = new Lazy<NinjectKernel>(() => new NinjectKernel());
		public static NinjectKernel Instance { get { return lazy.Value; } }

		private NinjectKernel() {
			// This runs once, on first access to Instance.
			kernel = new StandardKernel();
		}

		public StandardKernel kernel {
			get; set;
		}
	}
}
