/*
 * Opens URLs through Unity, and builds mailto links whose subject and body are percent-escaped.
 */
using UnityEngine;
using System;

namespace Pritaza
{
	// https://docs.unity3d.com/ja/2018.4/Manual/MobileKeyboard.html
	// urlencoding
	public static class OpenUrlExtension
	{
		public static void OpenUrl(string url)
		{
			Application.OpenURL(url);
		}

        public static void SendEmail(string to_email, string subject, string content)
        {
			// Escaping keeps spaces, '&' and '=' inside their query values; the address is joined
			// as given.
			OpenUrl("mailto:" + to_email + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(content));
        }
    }
}
