/*
 * Lists three access levels a feature can have: UpSale, Restricted and Unrestricted.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GameStateManagement
{
	public enum FeatureAvailability
	{
		UpSale,
		Restricted,
		Unrestricted,
	}
}
