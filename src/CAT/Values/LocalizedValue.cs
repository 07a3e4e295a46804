using System;
using EldeVia.Localization;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// A string value whose own text is a localization id: it reads as the localization service's
	/// string for that id, or as the text itself when there is no conductor or service. A referenced
	/// value is read as it is.
	/// </summary>
	[Serializable]
	public class LocalizedValue : StringValue
	{
		public LocalizedValue() : base() {}
		public LocalizedValue(string val) : base(val) {}

		public override string GetValue(CATContext context)
		{
			if(IsReference)
			{
				return base.GetValue(context);
			}
			return GetLocalizedString();
		}

		public string GetLocalizedString()
		{
			Conductor conductor = Conductor.GetConductor();
			if(conductor != null && !string.IsNullOrEmpty(value))
			{
				ILocalizationService localizationService = conductor.GetLocalServiceByInterface<ILocalizationService>();
				if(localizationService != null)
				{
					return localizationService.GetLocalizedString(value);
				}
			}
			return value;
		}
	}
}
