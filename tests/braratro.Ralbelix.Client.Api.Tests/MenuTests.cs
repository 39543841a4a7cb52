/*
 * The tests check the catalogue the plug-in uploads and stock changes. They do this either by
 * reading the "save…" lines the replacement server logs or by calling
 * RalbelixMenuConverter.ConvertMenu directly against the front's store. Every plug-in start
 * uploads in the background, so the button tests first wait in Settle and then use Skip to isolate
 * only the lines the button press adds. The converter tests edit store products, or the
 * LimitSendProductsCount setting, before converting and then check the items and categories that
 * come out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using braratro.Ralbelix.Client.Api.Properties;
using FrontRunner;
using Xunit;

namespace braratro.Ralbelix.Client.Api.Tests
{
    /// <summary>
    /// The menu upload and the stock changes as the plug-in sends them, then the
    /// converter's rules under them.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// These are the expected category names in upload order. Both the saveCategories line and
        /// the converter's Categories must match them exactly.
        /// </summary>
        private static readonly string[] Categories = { "Пицца", "Напитки", "Горячие напитки", "Добавки", "#Соусы", "Десерты", "Комбо" };

        /// <summary>
        /// Every catalogue call the server logs starts with "save".
        /// </summary>
        private static List<string> Saves(TestFront front) => front.Server.Lines.Where(l => l.StartsWith("save")).ToList();

        // Waits out the upload each plug-in start makes in the background (and any left over from an
        // earlier test): 2.5 s without a catalogue line is longer than its 2 s pause between batches.
        private static int Settle(TestFront front)
        {
            // Starting at -1 makes the first reading count as a change, even when it is zero.
            var count = -1;
            var since = DateTime.Now;
            for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(100))
            {
                var now = Saves(front).Count;
                // Any new line restarts the quiet period. The method returns only after lines
                // exist and 2.5 s have passed without another one.
                if (now != count) { count = now; since = DateTime.Now; }
                else if (now > 0 && DateTime.Now - since > TimeSpan.FromSeconds(2.5)) return now;
            }
            // If no quiet 2.5 s arrives within 30 s, the test fails.
            throw new TimeoutException("the menu upload did not settle");
        }

        [Fact]
        public void MenuGoesUpAtStartAndByTheButtonCategoriesFirst()
        {
            using (var front = new TestFront())
            {
                var atStart = Settle(front);
                Assert.Contains(Saves(front), l => l.StartsWith("saveCategories 7 items"));
                // The start-up upload sends 7 categories and a batch of 7 products, out of a total
                // of 17.
                Assert.Contains(Saves(front), l => l.StartsWith("saveProducts 7 items (0 hidden, total 17)"));

                // Pressing button 0 starts another full catalogue upload.
                front.Run("press 0");

                var pressed = Saves(front).Skip(atStart).ToList();
                // The press yields three lines: the categories first, then products in batches of
                // 10 and 7, which together make up all 17.
                Assert.Equal(3, pressed.Count);
                Assert.Equal("saveCategories 7 items (total 7): " + string.Join("; ", Categories), pressed[0]);
                // A sized product such as Пепперони gets an id with the "ProdId_" prefix, and a
                // product with an image is marked "+image".
                Assert.StartsWith("saveProducts 10 items (0 hidden, total 17): Маргарита 450 +image; Пепперони 520 id ProdId_", pressed[1]);
                // The two modifier groups show their minimum and maximum. Соусы also carries the
                // no-amount flag.
                Assert.Contains("; Четыре сыра 550 mods[Сыр 0..3, Соусы 0..2 noAmount];", pressed[1]);
                Assert.StartsWith("saveProducts 7 items (0 hidden, total 17): Капучино 180;", pressed[2]);
            }
        }

        [Fact]
        public void StockChangesSendAddedChangedAndRemovedHiddenAndNoDifferenceNothing()
        {
            using (var front = new TestFront())
            {
                // The current line count is taken so that only lines caused by the stock commands
                // are examined.
                var before = front.Server.Lines.Count;

                // "Пакет" is in no product group.
                front.Run("stock Пакет 10", "stock Кола 30", "stock Морс 5", "stock Тирамису remove", "stock Сок 10");

                // Each stock change that is sent goes out as a single-item saveProducts. The text
                // after "): " is that item.
                var sent = front.Server.Lines.Skip(before).Where(l => l.StartsWith("saveProducts 1 items"))
                    .Select(l => l.Substring(l.IndexOf("): ", StringComparison.Ordinal) + 3));
                // There are five commands and four lines. Сок has no difference and sends nothing.
                // Removing Тирамису sends it hidden, and Кола is sent under its full name.
                Assert.Equal(new[] { "Пакет", "Кола 0.5", "Морс", "Тирамису hidden" }, sent);
            }
        }

        [Fact]
        public void CategoriesAreTheGroupsWithAnActiveProductInAMenuSection()
        {
            // The front only has to exist while the converter reads its store.
            using (new TestFront())
            {
                // "Архив" holds only an inactive product and one in no menu section.
                var categories = new RalbelixMenuConverter().ConvertMenu().Categories;

                Assert.Equal(Categories, categories.Select(c => c.NameRu));
                // The category's external id is its product group's id.
                Assert.Equal("c1000000-0000-0000-0000-000000000001", categories[0].ExternalId);
            }
        }

        [Fact]
        public void PreparedServiceAndModifierProductsAreSkippedWeighedAndGoodsKept()
        {
            using (new TestFront())
            {
                var names = new RalbelixMenuConverter().ConvertMenu().Items.Select(i => i.NameRu).ToList();

                // 17 items remain: weighed products and goods are kept, while prepared items,
                // services, modifiers, inactive products and products in no menu section are left
                // out.
                Assert.Equal(17, names.Count);
                Assert.Contains("Сыр весовой", names);
                Assert.Contains("Кола 0.5", names);
                foreach (var skipped in new[] { "Тесто #заготовка", "Доставка", "Сыр", "#Кетчуп", "Старая пицца", "Пирог без меню" })
                    Assert.DoesNotContain(skipped, names);
            }
        }

        [Fact]
        public void SizedProductIdNamesTheProductAndItsDefaultSize()
        {
            using (var front = new TestFront())
            {
                var scale = (ProductScale)front.Host.Store.FindProduct("Пепперони").Scale;
                // This makes the product's second size its default.
                scale.DefaultSize = scale.Sizes[1];

                var items = new RalbelixMenuConverter().ConvertMenu().Items;

                // For a sized product the external id is "ProdId_", then the product id, "|", and
                // the default size's id. An unsized product keeps its bare id.
                Assert.Equal("ProdId_b1000000-0000-0000-0000-000000000002|5a000000-0000-0000-0000-000000000002",
                    items.Single(i => i.NameRu == "Пепперони").ExternalId);
                Assert.Equal("b1000000-0000-0000-0000-000000000001", items.Single(i => i.NameRu == "Маргарита").ExternalId);
            }
        }

        [Fact]
        public void ModifierOptionHasNoAmountWhenItsNameHasHashOrItHasAMinimum()
        {
            using (var front = new TestFront())
            {
                var store = front.Host.Store;
                var cheeses = store.FindProduct("Четыре сыра");
                var calzone = store.FindProduct("Кальцоне");
                // Additions builds a group modifier over group 04 with a single child, Сыр, at
                // most 1, and the minimum the test asks for.
                GroupModifier Additions(int min) => new GroupModifier
                {
                    ProductGroup = store.FindGroup(new Guid("c1000000-0000-0000-0000-000000000004")), MinimumAmount = min, MaximumAmount = 1,
                    Items = new List<Resto.Front.Api.Data.Assortment.IChildModifier> { new ChildModifier { Product = store.FindProduct("Сыр") } },
                };
                // The simple modifier added here has a "#" in its name and a minimum of 0.
                cheeses.SimpleModifiers = cheeses.SimpleModifiers.Append(new SimpleModifier { Product = store.FindProduct("#Без лука"), MaximumAmount = 1 }).ToList();
                cheeses.GroupModifiers = cheeses.GroupModifiers.Append(Additions(0)).ToList();
                // Кальцоне gets only the group with minimum 1.
                calzone.GroupModifiers = new[] { Additions(1) };

                var items = new RalbelixMenuConverter().ConvertMenu().Items;

                // Each modifier becomes a string like "product/modifier min: " followed by the
                // no-amount flag of every option.
                var noAmount = items.Where(i => i.Modifiers.Length > 0).SelectMany(i => i.Modifiers
                    .Select(m => $"{i.NameRu}/{m.Name} {m.Min}: " + string.Join(",", m.Options.Select(o => o.NoAmount))));
                // Options are False only when there is no hash and the minimum is 0. Без лука,
                // which has a hash, and the Соусы options are True. Every option under Кальцоне's
                // minimum-1 groups is True, including Сыр.
                Assert.Equal(new[]
                {
                    "Четыре сыра/Сыр 0: False", "Четыре сыра/Без лука 0: True", "Четыре сыра/Соусы 0: True,True",
                    "Четыре сыра/Добавки 0: False", "Кальцоне/Сыр 1: True", "Кальцоне/Добавки 1: True",
                }, noAmount);
            }
        }

        [Fact]
        public void ItemsGoInBatchesOfLimitSendProductsCountEachOnce()
        {
            var limit = Settings.Default["LimitSendProductsCount"];
            // The setting is shared by the whole process, so it is saved first and put back in
            // finally.
            Settings.Default["LimitSendProductsCount"] = 6;
            try
            {
                using (var front = new TestFront())
                {
                    var atStart = Settle(front);

                    front.Run("press 0");

                    var pressed = Saves(front).Skip(atStart).ToList();
                    // 17 products at a limit of 6 make batches of 6, 6 and 5 after the categories
                    // line.
                    Assert.Equal(new[] { "saveCategories 7", "saveProducts 6", "saveProducts 6", "saveProducts 5" },
                        pressed.Select(l => string.Join(" ", l.Split(' ').Take(2))));
                    // Splitting each batch's item list and counting distinct entries proves that
                    // all 17 products go out, each one once.
                    Assert.Equal(17, pressed.Skip(1).SelectMany(l => l.Substring(l.IndexOf("): ", StringComparison.Ordinal) + 3).Split(';')).Distinct().Count());
                }
            }
            finally
            {
                Settings.Default["LimitSendProductsCount"] = limit;
            }
        }
    }
}
