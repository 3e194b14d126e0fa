/*
 * Lists the execution times of one task between a start and an end date. Setting either date runs
 * the change callbacks, which clear and refill the same bound collection from the task's schedule.
 * The constructor assigns the task before setting the dates, because each date change already runs
 * the query.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using WELTETIX.TV;
using WELTETIX.TV.Tasks;

namespace TvApp
{
	public partial class ExecutionTimesView : UserControl
	{
		/// <summary>
		/// The defaults here are read once, when the type is first used; each instance then
		/// overwrites them in its constructor.
		/// </summary>
		public static readonly DependencyProperty StartDateProperty = DependencyProperty
			.Register("StartDate", typeof(DateTime), typeof(ExecutionTimesView), new UIPropertyMetadata(DateTime.Now, OnStartDateChanged));

		public static readonly DependencyProperty EndDateProperty = DependencyProperty
			.Register("EndDate", typeof(DateTime), typeof(ExecutionTimesView), new UIPropertyMetadata(DateTime.Now.AddDays(21.0), OnEndDateChanged));

		private ITask m_Task;
		private ObservableCollection<DateTime> m_ExecutionTimes = new ObservableCollection<DateTime>();

		public ExecutionTimesView(ITask task)
		{
			InitializeComponent();
			DataContext = this;
			// This must come before the date assignments, since their change callbacks query
			// m_Task.
			m_Task = task;
			StartDate = m_Task.StartTime;
			EndDate = StartDate.AddDays(21.0);
			// A change callback runs only when the new value differs from the current one, so this
			// call makes sure the list is filled at least once.
			UpdateExecutionTimes();
		}

		public DateTime StartDate
		{
			get { return (DateTime)GetValue(StartDateProperty); }
			set { SetValue(StartDateProperty, value); }
		}

		public DateTime EndDate
		{
			get { return (DateTime)GetValue(EndDateProperty); }
			set { SetValue(EndDateProperty, value); }
		}

		public ObservableCollection<DateTime> ExecutionTimes
		{
			get { return m_ExecutionTimes; }
		}


		private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ExecutionTimesView view = (ExecutionTimesView)d;
			view.UpdateExecutionTimes();
		}

		private static void OnEndDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ExecutionTimesView view = (ExecutionTimesView)d;
			view.UpdateExecutionTimes();
		}

		private void UpdateExecutionTimes()
		{
			// The collection is cleared and refilled rather than replaced, so bindings to
			// ExecutionTimes keep the same instance and follow its change notifications.
			m_ExecutionTimes.Clear();
			// The range covers whole days: it starts at midnight of StartDate and ends at the last
			// millisecond of EndDate's day, so an EndDate of 14:00 still includes times up to
			// 23:59:59.999.
			System.Collections.Generic.IList<DateTime> executionTimes = m_Task.GetExecutionTimes(StartDate.Date, EndDate.Date.AddDays(1.0).AddMilliseconds(-1.0));
			foreach (DateTime executionTime in executionTimes)
			{
				m_ExecutionTimes.Add(executionTime);
			}
		}
	}
}
