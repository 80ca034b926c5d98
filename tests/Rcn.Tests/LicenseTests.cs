/*
 * Checks that invalid licence keys are refused while the trial keeps working, and that the trial
 * notice counts days from the start date kept under the current user's registry.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace CalvoTia.RC.Tests
{
	/// <summary>Job 13: licence keys and the trial. Only invalid keys are used.</summary>
	public class LicenseTests
	{
		[Fact]
		public void InvalidKeyIsRefusedAndTheTrialGoesOn()
		{
			int status = 0;

			var boxes = Boxes.Run(() => status = Rcn.RcgSetLicenseInfo("ABCDE-FGHIJ-KLMNO-PQRST", "srab40000-1", "Company"));
			// A refused key returns 1, shows one box, and leaves the reported licence status at 1.
			Assert.Equal(1, status);
			Assert.Equal("Invalid Product License Key!", Assert.Single(boxes).Text);
			Assert.Equal(1, Rcn.RcgGetLicenseStatus());
			// The stored start date is held as DateTime ticks and must not lie in the future.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CalvoTia\Rcn8\Eval"))
				Assert.True(new DateTime(Convert.ToInt64(key.GetValue("Date"))) <= DateTime.Today);
			Rcn rcn = Boxes.NewRcn();
			rcn.RcgInsertText("still writes");
			Assert.Contains("still writes", rcn.RcgGetData());
		}

		[Fact]
		public void TrialNoticeCountsDownFromTheTrialStart()
		{
			const string path = @"Software\CalvoTia\Rcn8\Eval";
			object before;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
			{
				before = key.GetValue("Date");
				key.SetValue("Date", DateTime.Today.AddDays(-3).Ticks);
			}
			try
			{
				var boxes = Boxes.Run(() => { for (int i = 0; i < 3; i++) new Rcn(); });
				// A start three days back leaves 12 days, so the count runs from 15.
				Assert.Equal("EVALUATION DAYS REMAINING: 12", Assert.Single(boxes).Caption);
			}
			finally
			{
				// Restores the earlier value, or today's ticks where there was none, so other
				// tests see an unchanged trial.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
					key.SetValue("Date", before ?? DateTime.Today.Ticks);
			}
		}

		[Fact]
		public void ServerOrShortKeyIsRefusedWithoutABox()
		{
			int server = 0, shortKey = 0;

			var boxes = Boxes.Run(() =>
			{
				server = Rcn.RcgSetLicenseInfo2("ABCDS-FGHIJ-KLMNO-PQRST", "srab40000-1", "Company", "");
				shortKey = Rcn.RcgSetLicenseInfo("ABC", "srab40000-1", "Company");
			});
			Assert.Empty(boxes);
			Assert.Equal(1, server);
			Assert.Equal(1, shortKey);
		}
	}
}
