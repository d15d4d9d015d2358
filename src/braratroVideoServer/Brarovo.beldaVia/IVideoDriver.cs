/*
 * Exposes a video driver's id, its device settings and an error event.
 */
using System;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia
{
	public interface IVideoDriver
	{
		Guid GetId();
		DeviceSettings GetSettings();
		event Brarovo.VideoUtils.ErrorEventHandler ErrorEvent;
	}
}
