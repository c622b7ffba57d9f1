/*
 * Runs one IV sweep measurement from ten setup components: it presets them, configures each in a
 * fixed order, checks each for errors, then triggers the instrument and reads rows into a shared
 * buffer that is passed to SinkData. Channel data readers come either from an explicit data
 * selection (SelectData) or from the primary sweep's own data (SecureDataReaders). Selected data
 * that no reader supplies is filled with NaN values. With the secondary sweep enabled, StepAndFeed
 * repeats the trigger-and-read cycle once per secondary step; otherwise Feed runs it once.
 * AbortMeasurement and the read loops lock on the same trigger object, so an abort never runs in
 * the middle of a guarded read.
 */
using System;
using System.Threading;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.ValraNix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.ValraNix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.ValraNix.Functions
{
	public abstract class IvSweepSetupFunctionBase : MeasurementFunction, IIvSweepSetupFunction
	{
		private delegate Boolean FeedingMethod ();

		/// <summary>
		/// Timeout passed to every reader Read call in Feed and StepAndFeed.
		/// </summary>
		private const Int32 feedTimeout = 1500;
		/// <summary>
		/// Upper bound, in milliseconds, of the wait after an abort in WindUpMeasurement.
		/// </summary>
		private const Int32 waitingErrorTimeout = 100;

		protected MultiChannelPortSetup port;
		protected IvSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected SmuIvPulseSetup pulse;
		protected IvSweepMonitorSetup monitor;
		protected IvSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetupStub wait;
		protected MultiChannelSpguSetup spgu;
		protected SelectorSemiconductorRelaySetup selectorRelay;

		/// <summary>
		/// The SPGU trigger is associated with the spgu setup. Feed fires it before the internal
		/// trigger; StepAndFeed does not fire it.
		/// </summary>
		private SpguInternalTrigger spguTrigger;
		/// <summary>
		/// Also serves as the lock object shared by AbortMeasurement and the read loops.
		/// </summary>
		private InternalTrigger trigger;

		/// <summary>
		/// All four readers stay null until SelectData or SecureDataReaders creates them.
		/// </summary>
		private IChannelDataReader sweepDataReader;
		private IChannelDataReader biasDataReader;
		private IChannelDataReader monitorDataReader;
		private NanDataGeneratorSet nanDataReader;

		protected IvSweepSetupFunctionBase (ISetupContext context, MultiChannelPortSetup port, IvSweepSourceSetup sweep, MultiChannelBiasSetup bias, SmuIvPulseSetup pulse, IvSweepMonitorSetup monitor, IvSweepTimingSetup timing, AdcSetup adc, WaitTimeSetupStub wait, MultiChannelSpguSetup spgu, SelectorSemiconductorRelaySetup selectorRelay) : base (context)
		{
			Throw.ForNullArgs (port, sweep, bias, pulse, monitor, timing, adc, wait, spgu, selectorRelay);

			(this.port = port).Preset (context);
			(this.sweep = sweep).Preset (context);
			(this.bias = bias).Preset (context);
			(this.pulse = pulse).Preset (context);
			(this.monitor = monitor).Preset (context);
			(this.timing = timing).Preset (context);
			(this.adc = adc).Preset (context);
			(this.wait = wait).Preset (context);
			(this.spgu = spgu).Preset (context);
			(this.selectorRelay = selectorRelay).Preset (context);

			spguTrigger = new SpguInternalTrigger (context);
			spguTrigger.Associate (this.spgu);
			// Links the SPGU setup to the bias setup.
			this.spgu.Associate (bias);
			trigger = new InternalTrigger (context);

			sweepDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}

		/// <summary>
		/// Copy constructor: each component is cloned and the triggers are rebuilt around the
		/// clones. Readers are reset, so the copy builds its own readers on first use.
		/// </summary>
		protected IvSweepSetupFunctionBase (IvSweepSetupFunctionBase x) : base (x)
		{
			port = (MultiChannelPortSetup) x.port.Clone ();
			sweep = (IvSweepSourceSetup) x.sweep.Clone ();
			bias = (MultiChannelBiasSetup) x.bias.Clone ();
			pulse = (SmuIvPulseSetup) x.pulse.Clone ();
			monitor = (IvSweepMonitorSetup) x.monitor.Clone ();
			timing = (IvSweepTimingSetup) x.timing.Clone ();
			adc = (AdcSetup) x.adc.Clone ();
			wait = (WaitTimeSetupStub) x.wait.Clone ();
			spgu = (MultiChannelSpguSetup) x.spgu.Clone ();
			selectorRelay = (SelectorSemiconductorRelaySetup) x.selectorRelay.Clone ();

			spguTrigger = new SpguInternalTrigger (Context);
			spguTrigger.Associate (spgu);
			spgu.Associate (bias);
			trigger = new InternalTrigger (Context);

			sweepDataReader = null;
			biasDataReader = null;
			monitorDataReader = null;
			nanDataReader = null;
		}

		IMultiChannelPortSetup IIvSweepSetupFunction.Port
		{
			get { return port; }
		}

		public MultiChannelPortSetup Port
		{
			get { return port; }
		}

		IIvSweepSourceSetup IIvSweepSetupFunction.Sweep
		{
			get { return sweep; }
		}

		public IvSweepSourceSetup Sweep
		{
			get { return sweep; }
		}

		IMultiChannelBiasSetup IIvSweepSetupFunction.Bias
		{
			get { return bias; }
		}

		public MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		ISmuIvPulseSetup IIvSweepSetupFunction.Pulse
		{
			get { return pulse; }
		}

		public SmuIvPulseSetup Pulse
		{
			get { return pulse; }
		}

		IIvSweepMonitorSetup IIvSweepSetupFunction.Monitor
		{
			get { return monitor; }
		}

		public IvSweepMonitorSetup Monitor
		{
			get { return monitor; }
		}

		IIvSweepTimingSetup IIvSweepSetupFunction.Timing
		{
			get { return timing; }
		}

		public IvSweepTimingSetup Timing
		{
			get { return timing; }
		}

		IAdcSetup IIvSweepSetupFunction.Adc
		{
			get { return adc; }
		}

		public AdcSetup Adc
		{
			get { return adc; }
		}

		IWaitTimeSetup IIvSweepSetupFunction.Wait
		{
			get { return wait; }
		}

		public WaitTimeSetupStub Wait
		{
			get { return wait; }
		}

		IMultiChannelSpguSetup IIvSweepSetupFunction.Spgu
		{
			get { return spgu; }
		}

		public MultiChannelSpguSetup Spgu
		{
			get { return spgu; }
		}

		ISelectorSemiconductorRelaySetup IIvSweepSetupFunction.SelectorRelay
		{
			get { return selectorRelay; }
		}

		public SelectorSemiconductorRelaySetup SelectorRelay
		{
			get { return selectorRelay; }
		}

		/// <summary>
		/// Presets the base first, then every component and both triggers against the Context
		/// property rather than the argument.
		/// </summary>
		public override void Preset (ISetupContext context)
		{
			base.Preset (context);
			Preset ();
		}

		public void InspectSetups ()
		{
			sweep.Inspect ();
			bias.Inspect ();
		}

		/// <summary>
		/// Lists the data that can be chosen: sweep and bias data plus the monitor's time stamps.
		/// </summary>
		public override DatumDescriptorSet CollectData ()
		{
			DatumDescriptorSet types = new DatumDescriptorSet ();

			sweep.CollectData (types);
			bias.CollectData (types);
			monitor.CollectTimeStampData (types);

			return types;
		}

		public override void SelectData (DatumDescriptorSet selection)
		{
			Verify.NotNull (selection);

			CreateDataReaders (selection);
		}

		/// <summary>
		/// Builds readers if needed, then lists the provided descriptors in buffer order: sweep,
		/// bias, monitor, NaN.
		/// </summary>
		public override DatumDescriptorSet GetData ()
		{
			SecureDataReaders ();

			DatumDescriptorSet results = new DatumDescriptorSet ();

			if (sweepDataReader != null)
			{
				Collect (results, sweepDataReader);

			}

			if (biasDataReader != null)
			{
				Collect (results, biasDataReader);
			}

			if (monitorDataReader != null)
			{
				Collect (results, monitorDataReader);
			}

			if (nanDataReader != null)
			{
				Collect (results, nanDataReader);
			}

			return results;
		}

		/// <summary>
		/// Zero when the secondary sweep is disabled; otherwise its step count. For example, a
		/// five-step secondary sweep gives 5.
		/// </summary>
		public override Int32 Var2Count
		{
			get
			{
				if (!sweep.Secondary.Sweep.Enabled)
				{
					return 0;
				}

				return sweep.Secondary.Sweep.Count;
			}
		}

		protected override Boolean InvokeMeasurement ()
		{
			try
			{
				// The feeding routine is chosen up front from the secondary sweep's enabled state.
				FeedingMethod performFeeding = sweep.Secondary.Sweep.Enabled ? new FeedingMethod (StepAndFeed) : new FeedingMethod (Feed);

				SecureDataReaders ();
				// The monitor mode must be settled before the ADC and monitor setup below, because
				// it decides whether the ADC is set up.
				SwitchMonitorMode ();
		
				Context.Cuio.ClearError ();
				Context.Cuio.ClearBuffer ();
		
				port.SetUp ();
		
				// A bias-retentive primary sweep retains the port. The finally block below then
				// skips stopping the SPGU and stabilizing the port.
				if (sweep.Primary.BiasRetentive)
				{
					port.Retain ();
				}
				try
				{
					// Sweep and bias add their compliances to this table only after monitor.SetUp;
					// the monitor then uses the table to fix up its current ranging.
					CurrentComplianceTable currentComplianceTable = new CurrentComplianceTable ();
		
					selectorRelay.SetUp ();
					selectorRelay.ThrowOnError ();
		
					sweep.SetUp ();
					sweep.ThrowOnError ();
		
					timing.SetUp ();
					timing.ThrowOnError ();
		
					// Timing is applied to the pulse setup before the pulse is set up.
					timing.ApplyTo (pulse);
					pulse.SetUp ();
					pulse.ThrowOnError ();
		
					// Pulsed and burst modes skip the ADC setup; only other modes configure it.
					switch (monitor.Mode)
					{
						case IvSweepMonitorSetup.Modes.PulsedMeasurement:
						case IvSweepMonitorSetup.Modes.BurstMeasurement:
							break;
						default:
							adc.SetUp ();
							adc.ThrowOnError ();
							break;
					}
					monitor.SetUp ();
					monitor.ThrowOnError ();
		
					sweep.CollectCurrentCompliance (currentComplianceTable);
					bias.CollectCurrentCompliance (currentComplianceTable);
					monitor.FixUpImRanging (currentComplianceTable);
					monitor.ThrowOnError ();
		
					spgu.SetUp ();
					spgu.ThrowOnError ();
		
					if (Aborting)
					{
						return false;
					}
					// Bias setup and the feeding routine run while the queue is open; FlushQueue
					// inside the routine sends the queued commands. CloseQueue runs on every exit.
					Context.Cuio.OpenQueue ();
					try
					{
						bias.SetUp ();
						bias.ThrowOnError ();
		
						if (Aborting)
						{
							return false;
						}
						return performFeeding.Invoke ();
					}
					finally
					{
						Context.Cuio.CloseQueue ();
					}
				}
				finally
				{
					// On abort the SPGU trigger is stopped even when the bias is retained. A
					// non-retentive run also stabilizes the port, whether or not it was aborted.
					if (Aborting)
					{
						spguTrigger.Stop ();
					}
					if (!sweep.Primary.BiasRetentive)
					{
						spguTrigger.Stop ();
						port.Stabilize ();
					}
				}
			}
			finally
			{
				// SinkData(null) runs on every exit path, including early returns and exceptions.
				SinkData (null);
			}
		}

		/// <summary>
		/// Taking the lock waits until any read in progress in Feed or StepAndFeed has finished.
		/// </summary>
		protected override void AbortMeasurement ()
		{
			lock (trigger)
			{
				trigger.Abort ();
			}
		}

		/// <summary>
		/// After an abort, polls ErrorAsserted with a doubling sleep of 1, 2, 4, … ms. The elapsed
		/// time reaches 1, 3, 7, 15, 31, 63 and 127 ms, so at most seven sleeps run before 127
		/// exceeds the 100 ms bound.
		/// </summary>
		protected override void WindUpMeasurement ()
		{
			if (Aborting)
			{
				TimeSpan total = TimeSpan.FromMilliseconds (waitingErrorTimeout);
				TimeSpan interval = TimeSpan.FromMilliseconds (1);
				TimeSpan elapsed = TimeSpan.Zero;

				while (elapsed <= total)
				{
					Thread.Sleep (interval);
					elapsed += interval;
					interval += interval < total ? interval : TimeSpan.Zero;

					if (ErrorAsserted)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns a new two-element mask of codes 620 and 622 on each call.
		/// </summary>
		protected override ErrorCode[] GetErrorMask ()
		{
			return new ErrorCode[] { new ErrorCode (620), new ErrorCode (622) };
		}

		private void Preset ()
		{
			port.Preset (Context);
			sweep.Preset (Context);
			bias.Preset (Context);
			pulse.Preset (Context);
			monitor.Preset (Context);
			timing.Preset (Context);
			adc.Preset (Context);
			wait.Preset (Context);
			spgu.Preset (Context);
			selectorRelay.Preset (Context);

			spguTrigger.Preset (Context);
			trigger.Preset (Context);
		}

		/// <summary>
		/// One buffer holds a whole row. Sweep values start at 0, bias values follow, then monitor
		/// values, and NaN values fill the tail. For example, with 2 sweep, 1 bias, 3 monitor and 1
		/// NaN descriptor, the heads are 0, 2 and 3, the capacity is 7, and the NaN slot is index
		/// 6.
		/// </summary>
		private Boolean Feed ()
		{
			Int32 headSweepData = 0;
			Int32 headBiasData = headSweepData + sweepDataReader.DatumDscrs.Count;
			Int32 headMonitorData = headBiasData + biasDataReader.DatumDscrs.Count;
			Int32 capacity = sweepDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count;

			IQualifiedDouble[] buffer = new IQualifiedDouble[capacity];

			spguTrigger.Trigger ();
			trigger.Trigger ();

			Context.Cuio.FlushQueue ();
			// Checks for instrument errors after the flush, without clearing the buffer.
			trigger.ThrowOnErrorNoClearBuffer ();

			do
			{
				try
				{
					// Each row is read monitor first, then sweep, then bias. A negative return
					// from any reader ends the run with true. An abort seen inside the lock also
					// returns true, while an abort caught by the loop test aborts the trigger and
					// returns false.
					lock (trigger)
					{
						if (Aborting)
						{
							return true;
						}
						if (monitorDataReader.Read (feedTimeout, buffer, headMonitorData) < 0)
						{
							return true;
						}
						if (sweepDataReader.Read (feedTimeout, buffer, headSweepData) < 0)
						{
							return true;
						}
						if (biasDataReader.Read (feedTimeout, buffer, headBiasData) < 0)
						{
							return true;
						}
					}
					// NaN slots are filled outside the lock. The same array is handed to SinkData
					// for every row.
					nanDataReader.Read (buffer, capacity - nanDataReader.DatumDscrs.Count);
					SinkData (buffer);
				}
				catch (TimeoutException)
				{
					// A timeout only ends the run if some reader has reached its end of data or an
					// error is asserted; otherwise the read is retried.
					if (monitorDataReader.DataEnded || sweepDataReader.DataEnded || biasDataReader.DataEnded)
					{
						return true;
					}
					if (ErrorAsserted)
					{
						return true;
					}
				}
			}
			while (!Aborting);
			trigger.Abort ();
			return false;
		}

		/// <summary>
		/// Same row layout and read order as Feed, repeated once per secondary step. Only the
		/// internal trigger fires, once per step.
		/// </summary>
		private Boolean StepAndFeed ()
		{
			Int32 headSweepData = 0;
			Int32 headBiasData = headSweepData + sweepDataReader.DatumDscrs.Count;
			Int32 headMonitorData = headBiasData + biasDataReader.DatumDscrs.Count;
			Int32 capacity = sweepDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count;

			IQualifiedDouble[] buffer = new IQualifiedDouble[capacity];

			SmuSecondarySweepSetup secondarySweep = sweep.Secondary.Sweep;
			Int32 steps;
			Int32 stepCount;

			// Stops early once an error is asserted, returning true without reading further steps.
			for (steps = 0, stepCount = secondarySweep.Count;  steps < stepCount && !ErrorAsserted; steps++)
			{
				// Clears the end flags so the previous step's end does not end this step at once.
				monitorDataReader.ClearDataEnded ();
				sweepDataReader.ClearDataEnded ();
				biasDataReader.ClearDataEnded ();

				secondarySweep.Step (steps);

				trigger.Trigger ();

				Context.Cuio.FlushQueue ();
				trigger.ThrowOnErrorNoClearBuffer ();

				// Stays false only when an abort breaks the read loop, in which case the trigger
				// is aborted and false is returned.
				Boolean stepCompleted = false;

				do
				{
					try
					{
						lock (trigger)
						{
							if (Aborting)
							{
								break;
							}
							if (monitorDataReader.Read (feedTimeout, buffer, headMonitorData) < 0)
							{
								stepCompleted = true;
								break;
							}
							if (sweepDataReader.Read (feedTimeout, buffer, headSweepData) < 0)
							{
								stepCompleted = true;
								break;
							}
							if (biasDataReader.Read (feedTimeout, buffer, headBiasData) < 0)
							{
								stepCompleted = true;
								break;
							}
						}
						nanDataReader.Read (buffer, capacity - nanDataReader.DatumDscrs.Count);
						SinkData (buffer);
					}
					catch (TimeoutException)
					{
						if (monitorDataReader.DataEnded || sweepDataReader.DataEnded || biasDataReader.DataEnded)
						{
							stepCompleted = true;
							break;
						}
						if (ErrorAsserted)
						{
							return true;
						}
					}
				}
				while (!Aborting);

				if (!stepCompleted)
				{
					trigger.Abort ();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// If any reader is missing, rebuilds all of them from the primary sweep's data alone.
		/// </summary>
		private void SecureDataReaders ()
		{
			if (sweepDataReader == null || biasDataReader == null || monitorDataReader == null || nanDataReader == null)
			{
				DatumDescriptorSet selection = new DatumDescriptorSet ();

				sweep.Primary.Sweep.CollectData (selection);
				CreateDataReaders (selection);
			}
		}

		/// <summary>
		/// Source ranges are confined first. Each component then picks its descriptors from the
		/// selection, and any selected descriptor no reader claims becomes a NaN column. For
		/// example, if the selection is {A, B, C}, sweep claims A and monitor claims C, then only B
		/// is NaN.
		/// </summary>
		private void CreateDataReaders (DatumDescriptorSet selection)
		{
			sweep.ConfineSourceRange ();
			bias.ConfineSourceRange ();

			sweepDataReader = sweep.SelectData (selection);
			biasDataReader = bias.SelectData (selection);
			monitorDataReader = monitor.SelectData (selection);

			DatumDescriptorSet nonReadableData = new DatumDescriptorSet ();

			for (Int32 i = 0; i < selection.Count; i++)
			{
				DatumDescriptor datumDscr = selection [i];

				if (monitorDataReader.DatumDscrs.IndexOf (datumDscr) >= 0 || biasDataReader.DatumDscrs.IndexOf (datumDscr) >= 0 ||
					sweepDataReader.DatumDscrs.IndexOf (datumDscr) >= 0)
				{
					continue;
				}
				nonReadableData.Add (datumDscr);
			}
			nanDataReader = new NanDataGeneratorSet (nonReadableData);
		}

		/// <summary>
		/// An ArgumentException from Add is rethrown as DuplicateDataNameException carrying the
		/// descriptor's name.
		/// </summary>
		private void Collect (DatumDescriptorSet buffer, IChannelDataReader reader)
		{
			DatumDescriptorSet descriptors = reader.CloneDatumDscrs ();

			for (Int32 i = 0; i < descriptors.Count; i++)
			{
				try
				{
					buffer.Add (descriptors[i]);
				}
				catch (ArgumentException)
				{
					throw new DuplicateDataNameException (descriptors[i].Name);
				}
			}
		}

		/// <summary>
		/// Same as the overload above, for the NaN generator set.
		/// </summary>
		private void Collect (DatumDescriptorSet buffer, NanDataGeneratorSet reader)
		{
			DatumDescriptorSet descriptors = reader.CloneDatumDscrs ();

			for (Int32 i = 0; i < descriptors.Count; i++)
			{
				try
				{
					buffer.Add (descriptors[i]);
				}
				catch (ArgumentException)
				{
					throw new DuplicateDataNameException (descriptors[i].Name);
				}
			}
		}

		/// <summary>
		/// Sets and returns the monitor mode by first match. A pulsed primary, or an enabled pulsed
		/// synchronous output, gives PulsedMeasurement. An enabled pulsed secondary, or any pulsed
		/// SMU bias entry, gives BurstMeasurement. Otherwise the mode is SampleMeasurement. Bias
		/// entries that are not SmuIvBiasSetup are ignored.
		/// </summary>
		protected IvSweepMonitorSetup.Modes SwitchMonitorMode ()
		{
			if (sweep.Primary.Sweep.PrimaryPulsed)
			{
				return monitor.Mode = IvSweepMonitorSetup.Modes.PulsedMeasurement;
			}

			if (sweep.Primary.Sweep.Synchronous.Enabled && sweep.Primary.Sweep.SynchronousPulsed)
			{
				return monitor.Mode = IvSweepMonitorSetup.Modes.PulsedMeasurement;
			}

			if (sweep.Secondary.Sweep.Enabled && sweep.Secondary.Sweep.Pulsed)
			{
				return monitor.Mode = IvSweepMonitorSetup.Modes.BurstMeasurement;
			}

			BiasSetupSequence biasSetupSequence = bias.Sequence;

			for (Int32 i = 0; i < biasSetupSequence.Count; i++)
			{
				SmuIvBiasSetup smuBiasSetup = biasSetupSequence [i] as SmuIvBiasSetup;

				if (smuBiasSetup != null && smuBiasSetup.Bias.Pulsed)
				{
					return monitor.Mode = IvSweepMonitorSetup.Modes.BurstMeasurement;
				}
			}
			return monitor.Mode = IvSweepMonitorSetup.Modes.SampleMeasurement;
		}
	}
}
