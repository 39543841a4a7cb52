/*
 * Builds a loyalty menu from the front-end assortment available through PluginContext. ConvertMenu
 * fills categories first and products second, because the product pass and the modifier pass both
 * keep only entries whose parent group ID is already in Categories. Each product becomes one item
 * per entry from GetSizes, and each item carries modifiers that ConvertModifiers derives from the
 * product's simple and group modifiers at RalbelixPlugin.PriceCategory. Prices are cast to int,
 * which truncates any fractional part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using braratro.Ralbelix.Client.Api.Timers.DTOs;

namespace braratro.Ralbelix.Client.Api;

public class RalbelixMenuConverter
{
 
    /// <summary>
    /// Создать меню лоялти с категориями и продуктами магазина
    /// </summary>
    public RalbelixMenuModel ConvertMenu()
    {
        var ralbelixMenu = new RalbelixMenuModel();
      
        // ConvertProducts reads Categories, so this call must come first. If there are no
        // categories, every product is skipped, because All on an empty list returns true.
        ConvertCategories(ralbelixMenu);
        ConvertProducts(ralbelixMenu);
        
        return ralbelixMenu;
    }
    
    /// <summary>
    /// Конвертировать категории в меню лоялти
    /// </summary>
    /// <param name="ralbelixMenuModel"></param>
    private void ConvertCategories(RalbelixMenuModel ralbelixMenuModel)
    {
        var productGroups = PluginContext.Operations.GetProductGroups().ToList();
       
        ralbelixMenuModel.Categories = new List<RalbelixMenuCategoryModel>();
        
        foreach (var productGroup in productGroups)
        {
            // The null-conditional makes a null section list compare as false, so such products do
            // not count toward keeping the group.
            var products = productGroup.GetChildProducts().ToList()
                .Where(cp => cp.IsActive && cp.TryGetIncludedInMenuSections()?.Count > 0).ToList();
            
            // Groups with no qualifying child product are left out. Their products and group
            // modifiers are then dropped later as well.
            if (products.Count == 0)
                continue;
            
            var ralbelixCategory = new RalbelixMenuCategoryModel
            {
                ExternalId = productGroup.Id.ToString(),
                NameRu = productGroup.Name,
            };
            ralbelixMenuModel.Categories.Add(ralbelixCategory);
        }
    }
    
    /// <summary>
    /// Конвертировать продукты в меню лоялти
    /// </summary>
    /// <param name="ralbelixMenuModel"></param>
    private void ConvertProducts(RalbelixMenuModel ralbelixMenuModel)
    {
        try      
        {
            // This relies on enum ordering: only ProductType values declared before SERVICE pass
            // the filter.
            var products = PluginContext.Operations.GetActiveProducts().Where(product => product.IsActive && product.Type < ProductType.SERVICE)
                .ToList();
            
            PluginContext.Log.Info($"Products count: {products.Count}");
            
            var items = new List<RalbelixMenuItemModel>();
            // This is a deferred query. GetIncludedInMenuSectionsByProduct runs lazily as the
            // foreach below enumerates it.
            var braratroProducts = products.Where(product => PluginContext.Operations.GetIncludedInMenuSectionsByProduct(product).Count > 0);

            foreach(var braratroProduct in braratroProducts)
            { 
                // A product is skipped when its parent group ID is not among the kept categories.
                // A null parent yields a null ID, which never equals a category's ExternalId, so
                // that product is skipped too.
                if(ralbelixMenuModel.Categories.All(c => c.ExternalId != PluginContext.Operations.TryGetParentByProduct(braratroProduct)?.Id.ToString()))
                    continue;

                if (braratroProduct.Type == ProductType.PREPARED)
                {
                    continue;
                }
                var sizes = GetSizes(braratroProduct);
                   
                foreach (var size in sizes)
                {
                    // When a size ID exists, the external ID becomes, for example,
                    // "ProdId_{productId}|{sizeId}"; otherwise it is just the product ID. Cost
                    // always comes from sizes[0] and is truncated, so 149.9 becomes 149. Modifiers
                    // are rebuilt for every size.
                    var ralbelixItem = new RalbelixMenuItemModel
                    {
                        ExternalId = size.SizeId.HasValue
                            ? $"ProdId_{braratroProduct.Id}|{size.SizeId}"
                            : braratroProduct.Id.ToString(),

                        NameRu = braratroProduct.Name,
                        ExternalImgUrls = null,
                        DescriptionRu = braratroProduct.Description,
                        ExternalCategoryId = PluginContext.Operations.TryGetParentByProduct(braratroProduct).Id.ToString(),
                        Tags = null,
                        Base64images = PluginContext.Operations.TryGetProductMenuImage(braratroProduct),
                        Cost = (int) sizes[0].Price.CurrentPrice,
                        Modifiers = ConvertModifiers(braratroProduct, ralbelixMenuModel).ToArray(),
                     
                    };
                        
                    items.Add(ralbelixItem);
                }
            }
        
        
         
            // Items is assigned only after every product has converted. If any exception occurs,
            // control jumps to the catch and Items keeps whatever value it had before.
            ralbelixMenuModel.Items = new List<RalbelixMenuItemModel>(items);
        }
        catch(Exception e)
        {
            // Any failure is logged and swallowed, so ConvertMenu still returns the model with its
            // categories.
            PluginContext.Log.Error($"{e}");
        }
    }
    
    /// <summary>
    /// Конвертировать модификаторы продуктов в меню лоялти
    /// </summary>
    /// <param name="braratroProduct"></param>
    /// <param name="ralbelixMenuModel"></param>
    /// <returns></returns>
    private List<Modifier> ConvertModifiers(IProduct braratroProduct, RalbelixMenuModel ralbelixMenuModel)
    {
        //Группы модификаторов
        var braratroGroupModifiers =  braratroProduct.GetGroupModifiers(RalbelixPlugin.PriceCategory).Where(w=>w.MaximumAmount > 0).ToList();
        // Each simple modifier becomes a separate one-option modifier, unlike group modifiers,
        // which gather their items as options.
        var simpleModifiers = braratroProduct.GetSimpleModifiers(RalbelixPlugin.PriceCategory);
        
        var modifiers = new List<Modifier>();
        
        foreach (var simpleModifier in simpleModifiers)
        {
            // The option price comes from this catalogue lookup rather than from the modifier
            // entry itself.
            var prod = PluginContext.Operations.GetProductById(simpleModifier.Product.Id);
            
            // Required and Multiple are complementary: a minimum of 0 gives Required false and
            // Multiple true, and a minimum of 2 gives the reverse.
            var modifier = new Modifier
            {
                ExternalId = simpleModifier.Product.Id.ToString(),
                Name = simpleModifier.Product.Name.Replace("#", string.Empty),
                Description = simpleModifier.Product.Description,
                Required = simpleModifier.MinimumAmount > 0,
                Min = simpleModifier.MinimumAmount,
                Max = simpleModifier.MaximumAmount,
                Options = new List<Option>(),
                Multiple = simpleModifier.MinimumAmount == 0,
                Single = true,
            };

            var opt = new Option()
            {
                ExternalId = modifier.ExternalId,
                Name = modifier.Name,
                Price = (int)prod.Price,
                NoAmount = false
            };

            // The "#" check uses the original product name, before the Replace that removes "#"
            // from the displayed name.
            if (simpleModifier.Product.Name.Contains("#") || simpleModifier.MinimumAmount > 0)
            {
                opt.NoAmount = true;
            }
                
            modifier.Options.Add(opt);
            modifiers.Add(modifier);
        }
        
        foreach (var braratroGroupModifier in braratroGroupModifiers)
        { 
            // A group modifier is kept only if its product group was also emitted as a menu
            // category and it has items. The MaximumAmount check repeats the filter applied when
            // the list was built.
            if(ralbelixMenuModel.Categories.FirstOrDefault(cat => cat.ExternalId == braratroGroupModifier.ProductGroup.Id.ToString()) == null
               || braratroGroupModifier.Items.Count == 0 || braratroGroupModifier.MaximumAmount == 0)
                continue;
           
            var modifier = new Modifier
            {
                ExternalId = braratroGroupModifier.ProductGroup.Id.ToString(),
                Name = braratroGroupModifier.ProductGroup.Name.Replace("#", string.Empty),
                Description = "",
                Required = braratroGroupModifier.MinimumAmount > 0 ,
                Min = braratroGroupModifier.MinimumAmount,
                Max = braratroGroupModifier.MaximumAmount,
                Options = new List<Option>(),
                Multiple = braratroGroupModifier.MinimumAmount == 0,
            };
            
            foreach (var simpleModifier in braratroGroupModifier.Items)
            {
                if (simpleModifier == null)
                    continue;
                
                var prod = PluginContext.Operations.GetProductById(simpleModifier.Product.Id);
                
                // Unlike the modifier name, option names keep any "#".
                var opt = new Option()
                {
                    ExternalId = simpleModifier.Product.Id.ToString(),
                    Name = simpleModifier.Product.Name,
                    Price = (int)prod.Price,
                    NoAmount = false
                };

                // NoAmount here depends on the group's name and minimum, so it is the same for
                // every option in the group.
                if (braratroGroupModifier.ProductGroup.Name.Contains("#")  || braratroGroupModifier.MinimumAmount > 0)
                {
                    opt.NoAmount = true;
                }
                modifier.Options.Add(opt);

            }

            // A group whose items were all null yields no options and is dropped.
            if (modifier.Options.Count > 0)
            {
                modifiers.Add(modifier);
            }
        }
        return modifiers;
    }
    
    /// <summary>
    /// Получить размеры продукта для создания вариаций через sizeChart
    /// </summary>
    /// <param name="braratroProduct"></param>
    /// <returns></returns>
    private List<SizePrice> GetSizes(IProduct braratroProduct)
    {
        // Only the scale's default size is used. A product without a scale gets a null SizeId,
        // which makes the caller use the plain product ID.
        var productSize = braratroProduct.Scale?.DefaultSize;

        // The list always holds exactly one entry priced at the product's base price, so
        // ConvertProducts emits one item per product.
        var sizes = new List<SizePrice>
        {
            new SizePrice()
            {
                Price = new Price()
                {
                    CurrentPrice = braratroProduct.Price
                },
                SizeId = productSize?.Id
            }
        };
        
        
        return sizes;
    }
}
