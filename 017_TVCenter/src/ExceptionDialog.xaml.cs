/*
 * Shows one or more exceptions in a dialog with only an OK button, and lets the user mail or save
 * them with the optional text typed into the description box. The single-exception constructor
 * wraps its argument in a one-item list, and mail and save both pass that list to
 * SystemInformation.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Translation;
using System.Windows;
using WELTETIX.WPFCore;

namespace TvApp
{
	public partial class ExceptionDialog : StandardDialog
	{
		public ExceptionDialog(Exception exception)
			: this(new List<Exception>() { exception })
		{
		}

		public ExceptionDialog(IList<Exception> exceptions)
		{
			m_Exception = exceptions;
			InitializeComponent();
			StandardDialogButtons = StandardDialogButtons.Ok;
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			MinHeight = ActualHeight;
		}

		private void OnButtonClickMail(object sender, RoutedEventArgs e)
		{
			SystemInformation.MailTo(m_Exception, UserDescription);
		}

		private void OnButtonClickSave(object sender, RoutedEventArgs e)
		{
			SystemInformation.Save(null, m_Exception, UserDescription);
		}

		string UserDescription
		{
			get
			{
				string appDescription = m_TextBoxDescription.Text;
				// An empty box gives null, so SystemInformation receives null rather than an empty
				// description.
				if (string.IsNullOrEmpty(appDescription))
					return null;
				return appDescription;
			}
		}
		
		IList<Exception> m_Exception;
	}
}
