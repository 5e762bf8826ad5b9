/*
 * Keeps the identification data of a cash register as WPF dependency properties so the UI can bind
 * to it. The data comes from a ResponseInfo reply: model, three identification numbers and
 * firmware. An address and port can be added, either as plain values or as an IPEndPoint. The
 * constructors chain, so the endpoint constructor fills in every field.
 */
using System.Net;
using System.Windows;

namespace ObveNor
{
	public class DaneKasy : DependencyObject
	{
		public static readonly DependencyProperty AdresProperty = DependencyProperty.Register("Adres", typeof(string), typeof(DaneKasy));
		public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(DaneKasy));
		/// <summary>
		/// Holds the endpoint object next to the separate Adres and Port values. Only the
		/// IPEndPoint constructor sets it.
		/// </summary>
		public static readonly DependencyProperty AdresPortProperty = DependencyProperty.Register("AdresPort", typeof(IPEndPoint), typeof(DaneKasy));
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(string), typeof(DaneKasy));
		public static readonly DependencyProperty NumerEwidencyjnyProperty = DependencyProperty.Register("NumerEwidencyjny", typeof(string), typeof(DaneKasy));
		public static readonly DependencyProperty NumerFabrycznyProperty = DependencyProperty.Register("NumerFabryczny", typeof(string), typeof(DaneKasy));
		public static readonly DependencyProperty NumerUnikatowyProperty = DependencyProperty.Register("NumerUnikatowy", typeof(string), typeof(DaneKasy));
		public static readonly DependencyProperty WersjaProgramuProperty = DependencyProperty.Register("WersjaProgramu", typeof(string), typeof(DaneKasy));

		public DaneKasy()
		{
		}

		public DaneKasy(string numerUnikatowy)
		{
			NumerUnikatowy = numerUnikatowy;
		}

		/// <summary>
		/// Each field is read with null-conditional access. A null info, or an info whose result is
		/// null, leaves the device fields null and throws nothing.
		/// </summary>
		public DaneKasy(ResponseInfo info)
		{
			Model = info?.result?.model;
			NumerEwidencyjny = info?.result?.nrEwid;
			NumerFabryczny = info?.result?.nrFabr;
			NumerUnikatowy = info?.result?.nrUnik;
			WersjaProgramu = info?.result?.firmware;
		}

		public DaneKasy(string adres, int port, ResponseInfo info) : this(info)
		{
			Adres = adres;
			Port = port;
		}

		/// <summary>
		/// Runs the ResponseInfo constructor first, then sets Adres and Port, then AdresPort. For
		/// example, an endpoint with port 5000 gives Port 5000, and Adres is the text of its
		/// Address. A null endPoint throws before any field is set.
		/// </summary>
		public DaneKasy(IPEndPoint endPoint, ResponseInfo info) : this(endPoint.Address.ToString(), endPoint.Port, info)
		{
			AdresPort = endPoint;
		}

		public string Adres { get => (string)GetValue(AdresProperty); set => SetValue(AdresProperty, value); }
		public int Port { get => (int)GetValue(PortProperty); set => SetValue(PortProperty, value); }
		public IPEndPoint AdresPort { get => (IPEndPoint)GetValue(AdresPortProperty); set => SetValue(AdresPortProperty, value); }
		public string Model { get => (string)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }
		public string NumerEwidencyjny { get => (string)GetValue(NumerEwidencyjnyProperty); set => SetValue(NumerEwidencyjnyProperty, value); }
		public string NumerFabryczny { get => (string)GetValue(NumerFabrycznyProperty); set => SetValue(NumerFabrycznyProperty, value); }
		public string NumerUnikatowy { get => (string)GetValue(NumerUnikatowyProperty); set => SetValue(NumerUnikatowyProperty, value); }
		public string WersjaProgramu { get => (string)GetValue(WersjaProgramuProperty); set => SetValue(WersjaProgramuProperty, value); }
	}
}
