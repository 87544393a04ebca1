using System;

namespace DuckerLibrary
{
	/// <summary>
	/// Wrapper class to keep track of fadeouts in DuckerASC
	/// </summary>
	public class TimeContainer
	{
		/// <summary> Gets or sets the total time that this has been reduced.</summary>
		public TimeSpan TimeDucked
		{
			get; set;
		}

		/// <summary> Gets or sets the time that this has been increased back to normal.</summary>
		public TimeSpan TimeFadeIn
		{
			get; set;
		}

		/// <summary> Gets or sets whether or not this triggered a duck.</summary>
		public bool Triggered
		{
			get; set;
		}

		/// <summary> Construct a new instance of TimeContainer.
		/// 
		/// </summary>
		/// <param name="td">Starting time for ducking</param>
		/// <param name="tfi">Starting time for fadeout</param>
		public TimeContainer(TimeSpan td, TimeSpan tfi) {
			TimeDucked = td;
			TimeFadeIn = tfi;
			Triggered = false;
		}
	}
}
