// Stand-in for the QuestPDF library: only the fluent members the HallOfFame module calls.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    /// <summary>The fluent calls: each puts an element into the container and returns the element's own slot.</summary>
    public static class ElementExtensions
    {
        private static T Add<T>(IContainer container, T element) where T : Element
        {
            ((Container)container).Child = element;
            return element;
        }

        /// <summary>The box the border, background and corner calls style: the one just added, or a new one.</summary>
        private static Box Styled(IContainer container) =>
            container is Box box && box.Child == null ? box : Add(container, new Box());

        public static IContainer Padding(this IContainer container, float value) =>
            Add(container, new Elements.Padding { Left = value, Top = value, Right = value, Bottom = value });

        public static IContainer PaddingVertical(this IContainer container, float value) =>
            Add(container, new Elements.Padding { Top = value, Bottom = value });

        public static IContainer PaddingHorizontal(this IContainer container, float value) =>
            Add(container, new Elements.Padding { Left = value, Right = value });

        public static IContainer PaddingTop(this IContainer container, float value) =>
            Add(container, new Elements.Padding { Top = value });

        public static IContainer PaddingBottom(this IContainer container, float value) =>
            Add(container, new Elements.Padding { Bottom = value });

        /// <summary>Starts a new bordered box; BorderColor, Background and CornerRadius that follow style it.</summary>
        public static IContainer Border(this IContainer container, float value) =>
            Add(container, new Box { BorderWidth = value });

        public static IContainer BorderColor(this IContainer container, string color)
        {
            var box = Styled(container);
            box.BorderColor = color;
            return box;
        }

        public static IContainer Background(this IContainer container, string color)
        {
            var box = Styled(container);
            box.Fill = color;
            return box;
        }

        public static IContainer CornerRadius(this IContainer container, float value)
        {
            var box = Styled(container);
            box.Radius = value;
            return box;
        }

        public static IContainer Height(this IContainer container, float value) =>
            Add(container, new FixedHeight { Height = value });

        public static IContainer ExtendVertical(this IContainer container) =>
            Add(container, new Elements.ExtendVertical());

        public static IContainer AlignBottom(this IContainer container) =>
            Add(container, new Elements.AlignBottom());

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var descriptor = new ColumnDescriptor();
            handler(descriptor);
            Add(container, descriptor.Column);
        }

        public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
        {
            var descriptor = new LayersDescriptor();
            handler(descriptor);
            Add(container, descriptor.Layers);
        }

        public static ImageDescriptor Image(this IContainer container, byte[] imageData)
        {
            Add(container, new Elements.Image { Data = imageData });
            return new ImageDescriptor();
        }

        public static TextSpanDescriptor Text(this IContainer container, string text) =>
            new TextSpanDescriptor(Add(container, new Elements.Text { Content = text }));
    }

    /// <summary>Items of a column, stacked top-down.</summary>
    public class ColumnDescriptor
    {
        internal Elements.Column Column { get; } = new Elements.Column();

        public IContainer Item()
        {
            var slot = new Slot();
            Column.Items.Add(slot);
            return slot;
        }
    }

    /// <summary>Layers drawn over each other in the order they are declared.</summary>
    public class LayersDescriptor
    {
        internal Elements.Layers Layers { get; } = new Elements.Layers();

        public IContainer Layer()
        {
            var slot = new Slot();
            Layers.All.Add(slot);
            return slot;
        }

        /// <summary>The layer whose content decides the height.</summary>
        public IContainer PrimaryLayer()
        {
            var slot = (Slot)Layer();
            Layers.Primary = slot;
            return slot;
        }
    }

    public class ImageDescriptor
    {
        /// <summary>Stretches the image over the whole area, ignoring its aspect ratio (the image's only fit here).</summary>
        public ImageDescriptor FitUnproportionally() => this;
    }

    /// <summary>Styles one text element.</summary>
    public class TextSpanDescriptor
    {
        private readonly Elements.Text _text;

        internal TextSpanDescriptor(Elements.Text text) => _text = text;

        public TextSpanDescriptor FontSize(float value) { _text.Size = value; return this; }

        /// <summary>Weight 800; the system font's bold face is used for weights from 600 up.</summary>
        public TextSpanDescriptor ExtraBold() { _text.Weight = 800; return this; }

        /// <summary>Weight 600.</summary>
        public TextSpanDescriptor SemiBold() { _text.Weight = 600; return this; }

        public TextSpanDescriptor FontColor(string color) { _text.Color = color; return this; }

        /// <summary>Extra space after each character, in points.</summary>
        public TextSpanDescriptor LetterSpacing(float value) { _text.LetterSpacing = value; return this; }

        /// <summary>Line height as a multiple of the font size.</summary>
        public TextSpanDescriptor LineHeight(float value) { _text.LineHeight = value; return this; }
    }
}
