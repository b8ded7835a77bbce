/*
 * Gives a CustomRole whose directory sits under the bundled default PSD roles folder.
 */
using System;
using UnityEngine;

namespace AppMain
{
	[Serializable]
	public class BundleCustomRole : CustomRole
	{
		public override string dir
		{
			get
			{
				// modelAddress is appended after the trailing slash, so "hero" yields AssetsPath +
				// "defaultRes/psdRoles/hero".
				return FilePath.AssetsPath + "defaultRes/psdRoles/" + this.modelAddress;
			}
		}

		public BundleCustomRole(string name, string caseid) : base(name, caseid)
		{
		}
	}
}
