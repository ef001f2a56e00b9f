using System;
using System.Text;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;


namespace TeldeTix
{
	/// <summary>Loads and manages localized content</summary>
	public class Localized : MonoBehaviour
	{
		/// <summary>String that can be passed to the other Apply methods defined in the class that is not fully qualified.</summary>
		public struct NotFullyQualifiedKey
		{
			public readonly string Value;
			
			public NotFullyQualifiedKey(string value)
			{
				Value = value;
			}
			
			public static implicit operator string(NotFullyQualifiedKey key)
			{
				return key.Value;
			}
			
			public static explicit operator NotFullyQualifiedKey(string value)
			{
				return new NotFullyQualifiedKey(value);
			}
		}

		/// <summary>String that can be passed to the other Apply methods defined in the class that is fully qualified.</summary>
		public struct FullyQualifiedKey
		{
			public readonly string Value;
			
			public FullyQualifiedKey(string value)
			{
				Value = value;
			}
			
			public static implicit operator string(FullyQualifiedKey key)
			{
				return key.Value;
			}
			
			public static explicit operator FullyQualifiedKey(string value)
			{
				return new FullyQualifiedKey(value);
			}
		}
		
		/// <summary>Localization key for this component.</summary>
		[SerializeField]
		private string key;
		
		/// <summary>Text of the component before it was first localized.</summary>
		private string originalText;
		
		/// <summary>True if the key is fully qualified; otherwise, false.</summary>
		[SerializeField]
		private bool keyIsFullyQualified = true;
		
		/// <summary>Unity call when object comes alive.</summary>
		void Awake()
		{
			// Subscribing in Awake catches language changes that happen before Start.
			LocalizationProvider.CurrentLanguageChanged += LoadKey;
		}

		/// <summary>Unity call to start.</summary>
		void Start()
		{
			// Localization runs at start only if the provider already exists; otherwise the
			// language-change event applies it later.
			if (Singleton<LocalizationProvider>.IsAlive)
			{
				LoadKey();
			}
		}

		/// <summary>Destructor</summary>
		void OnDestroy()
		{
			// Without unsubscribing, the static event would keep calling into a destroyed
			// component.
			LocalizationProvider.CurrentLanguageChanged -= LoadKey;
		}
		
		/// <summary>Gets an updates the text of specified component with localized value</summary>
		/// <param name="text">Text component to update</param>
		/// <param name="key">Localization key for text</param>
		/// <param name="keyIsFullyQualified">True if supplied key is fully qualified; otherwise, false.</param>
		/// <param name="originalText">Default text to use if no localized string was found for supplied key</param>
		static void Apply(Text text, string key, bool keyIsFullyQualified, string originalText = null)
		{
			string lookupKey = key;
			
			if (!keyIsFullyQualified)
			{
				// Not-qualified keys are joined to the object's hierarchy path, for example
				// "Canvas.Title" plus key "Label" gives "Canvas.Title.Label".
				lookupKey = GetFullyQualifiedName(text.transform, true, key);
			}
			else if (string.IsNullOrEmpty(key))
			{
				// An empty qualified key falls back to the text itself as the lookup key.
				lookupKey = originalText ?? text.text;
			}
			
			var localized = LocalizationProvider.GetLocalizedValue(lookupKey);

			// A result equal to the key is treated as not found, so the existing text stays.
			if (!string.IsNullOrEmpty(localized) && lookupKey != localized)
			{
				text.text = localized;
			}
		}
		
		/// <summary>Gets an updates the text of specified component with localized value from a fully qualified key.</summary>
		public static void Apply(Text text, FullyQualifiedKey key)
		{
			Apply(text, key, true);
		}

		/// <summary>Gets an updates the text of specified component with localized value from a not fully qualified key.</summary>
		public static void Apply(Text text, NotFullyQualifiedKey key)
		{
			Apply(text, key, false);
		}
		
		/// <summary>Gets an updates the text of specified component with localized value</summary>
		/// <param name="text">Text component to update</param>
		/// <param name="key">Localization key for text</param>
		/// <param name="keyIsFullyQualified">True if supplied key is fully qualified; otherwise, false.</param>
		static void Apply(Image image, string key, bool keyIsFullyQualified)
		{
			string lookupKey = !keyIsFullyQualified ? GetFullyQualifiedName(image.transform, true, key) : key;

			var localizedKey = LocalizationProvider.GetLocalizedValue(lookupKey);

			// The localized value is a Resources path; a sprite that fails to load leaves the
			// image unchanged.
			if (!string.IsNullOrEmpty(localizedKey) && lookupKey != localizedKey)
			{
				var sprite = Resources.Load<Sprite>(localizedKey);
				if (sprite != null)
				{
					image.sprite = sprite;
				}
			}
		}
		
		/// <summary>Gets an updates the text of specified component with localized value from a fully qualified key.</summary>
		public static void Apply(Image image, FullyQualifiedKey key)
		{
			Apply(image, key, true);
		}

		/// <summary>Gets an updates the text of specified component with localized value from a not fully qualified key.</summary>
		public static void Apply(Image image, NotFullyQualifiedKey key)
		{
			Apply(image, key, false);
		}
		
		/// <summary>Gets an updates the text of specified component with localized value</summary>
		/// <param name="text">Text component to update</param>
		/// <param name="key">Localization key for text</param>
		/// <param name="keyIsFullyQualified">True if supplied key is fully qualified; otherwise, false.</param>
		static void Apply(RawImage rawImage, string key, bool keyIsFullyQualified)
		{
			string lookupKey = !keyIsFullyQualified ? GetFullyQualifiedName(rawImage.transform, true, key) : key;

			var localizedKey = LocalizationProvider.GetLocalizedValue(lookupKey);

			if (!string.IsNullOrEmpty(localizedKey) && lookupKey != localizedKey)
			{
				var texture = Resources.Load<Texture>(localizedKey);
				if (texture != null)
				{
					rawImage.texture = texture;
				}
			}
		}
		
		/// <summary>Gets an updates the text of specified component with localized value from a fully qualified key.</summary>
		public static void Apply(RawImage rawImage, FullyQualifiedKey key)
		{
			Apply(rawImage, key, true);
		}

		/// <summary>Gets an updates the text of specified component with localized value from a not fully qualified key.</summary>
		public static void Apply(RawImage rawImage, NotFullyQualifiedKey key)
		{
			Apply(rawImage, key, false);
		}
		
		/// <summary>Loads the location key and, if a valid value exists, updates the text component</summary>
		private void LoadKey()
		{
			// Only the first component found is localized, checked in the order Text, Image, then
			// RawImage.
			var text = GetComponent<Text>();
			if (text != null)
			{
				// Keeps the text from before the first localization, so later language changes
				// look up the source text rather than an earlier translation.
				if (string.IsNullOrEmpty(originalText))
				{
					originalText = text.text;
				}
				Apply(text, key, keyIsFullyQualified, originalText);
				return;
			}

			var image = GetComponent<Image>();
			if (image != null)
			{
				Apply(image, key, keyIsFullyQualified);
				return;
			}

			var rawImage = GetComponent<RawImage>();
			if (rawImage != null)
			{
				Apply(rawImage, key, keyIsFullyQualified);
				return;
			}
		}	
		
		/// <summary>Create a fully qualified name of this object</summary>
		/// <param name="transform">Transform for a particular Game Object</param>
		/// <param name="removeSpaces">True to remove spaces from object names</param>
		/// <param name="postfix">Optional postfix</param>
		/// <returns>Full qualified name of object</returns>
		public static string GetFullyQualifiedName(Transform transform, bool removeSpaces, string postfix = null)
		{
			var stringBuilder = new System.Text.StringBuilder();
			// Walks from this object up to the root, prepending each name so the path reads root
			// first.
			do
			{
				if (stringBuilder.Length != 0)
				{
					stringBuilder.Insert(0, '.');
				}
				if (!removeSpaces)
				{
					stringBuilder.Insert(0, transform.name);
				}
				else
				{
					string str = transform.name;
					// Characters are inserted back to front at index 0, which keeps their order
					// while dropping whitespace, for example "My Button" gives "MyButton".
					for (int i = str.Length - 1; i >= 0; i--)
					{
						if (!Char.IsWhiteSpace(str[i]))
						{
							stringBuilder.Insert(0, str[i]);
						}
					}
				}
				transform = transform.parent;
			}
			while (transform != null);
			
			if (!string.IsNullOrEmpty(postfix))
			{
				stringBuilder.Append('.');
				stringBuilder.Append(postfix);
			}

			return stringBuilder.ToString();
		}
	}
}
