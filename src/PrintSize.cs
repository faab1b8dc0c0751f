/*
 * Defines serializable enums for photo print sizes (inch, centimetre and named formats, plus
 * Custom) and for measurement units.
 */
using System;

namespace VeltaTro
{
	[Serializable]
	public enum PhotoSizeEnum {in2p5x3p25, in3x4, in3p5x5, in4x6, in5x7, in6x8, in8x10, cm6x8, 
								   cm7x10, cm9x13, cm10x15, cm13x18, cm15x21, cm18x24, cm20x25, 
								   Card, ESize, LSize, L2Size, Mutsugiri, FullPage, Custom};

	[Serializable]
	public enum UnitEnum {Inches, Millimeters, Centimeters};
}
