/*
 * Holds one map pin's data: address, description and colour are fixed, and only Position raises
 * change notification, so a pin can be moved but not relabelled.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.BetterMaps;

namespace RalteLix.ViewModels.Partials
{
	public class MapLocationViewModel : INotifyPropertyChanged
	{
		public string Address { get; }
		public string Description { get; }
		public Color Colour { get; }

		private Position _position;
		public Position Position
		{
			get => _position;
			set
			{
				// Positions are compared with Equals, so setting the same coordinates raises
				// nothing.
				if (!_position.Equals(value))
				{
					_position = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position)));
				}
			}
		}

		public MapLocationViewModel(string address, string description, Color colour, Position position)
		{
			Address = address;
			Description = description;
			Position = position;
			Colour = colour;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
