using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace FireGenius.Tests
{
	/// <summary>
	/// Runs an action on the form and answers its modal windows as a user would: message boxes are
	/// read and closed, the file dialog gets the file's name and is confirmed.
	/// </summary>
	static class Finestre
	{
		public static T Campo<T>(object Oggetto,string Nome)
		{
			Type Tipo=Oggetto.GetType();
			while (Tipo.GetField(Nome,BindingFlags.NonPublic|BindingFlags.Instance)==null) Tipo=Tipo.BaseType;
			return (T)Tipo.GetField(Nome,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(Oggetto);
		}

		public static List<string> Esegui(Action Azione,FileDialog Dialogo=null,string File=null)
		{
			List<string> Messaggi=new List<string>();
			Timer Orologio=new Timer { Interval=200 };
			Orologio.Tick+=(s,e) =>
			{
				foreach (Form Finestra in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!Finestra.Modal) continue;
					FieldInfo Testo=Finestra.GetType().GetField("msgbox_text",BindingFlags.NonPublic|BindingFlags.Instance);
					if (Testo!=null)
					{
						Messaggi.Add((string)Testo.GetValue(Finestra));
						Finestra.Close();
					}
					else if (Dialogo!=null)
					{
						Campo<ComboBox>(Dialogo,"fileNameComboBox").Text=File;
						Campo<Button>(Dialogo,"openSaveButton").PerformClick();
					}
				}
			};
			Orologio.Start();
			try
			{
				Azione();
			}
			finally
			{
				Orologio.Stop();
				Orologio.Dispose();
			}
			return Messaggi;
		}
	}
}
