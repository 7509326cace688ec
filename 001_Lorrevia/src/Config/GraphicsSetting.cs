namespace Config
{
	/// <summary>
	/// Quality levels, by their index in the engine's quality settings.
	/// </summary>
	public enum GraphicsSetting
	{
		QualityHigh = 3
	}
}
