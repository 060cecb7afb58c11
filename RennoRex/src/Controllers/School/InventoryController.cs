/*
 * Exposes a school's inventory over HTTP: categories, items with their variants, per-variant shop
 * listings, stock adjustments and orders, with each action handing its work to one of three
 * injected services. Every action follows the same order: it runs the school-access check first,
 * and if that check yields a result, the action returns it before any service is called. Write
 * actions map the service result to 200 with data (or 204 for deletes and cancel) on success and
 * to 400 with its errors otherwise, while list reads return the service output directly.
 * Fulfilment and stock adjustments also pass the caller's id, which a private helper reads from
 * the user's claims.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Inventory;

namespace RennoRex.Controllers.School;

/// <summary>
/// Every route here sits behind the Shop feature; reads need inventory.view, writes need
/// inventory.manage, and fulfilment alone needs inventory.disperse.
/// </summary>
[Route("school/{schoolId:guid}/inventory")]
[RequireFeature(RalleTo.Domain.Enums.SchoolFeature.InventoryManagement)]
public class InventoryController : SchoolScopedControllerBase
{
    /// <summary>
    /// Category service behind the create, paged list, dropdown list, known-sizes, update and
    /// delete routes under categories.
    /// </summary>
    private readonly IInventoryCategoryService _categories;
    /// <summary>
    /// One item service covers items and also their variants, listings and stock adjustments; the
    /// controller has no separate variant service.
    /// </summary>
    private readonly IInventoryItemService _items;
    /// <summary>
    /// The order service is used only to list, fulfil and cancel orders; no route here creates an
    /// order.
    /// </summary>
    private readonly IInventoryOrderService _orders;

    /// <summary>
    /// The three services are injected and stored as they are; the controller keeps no other state,
    /// so each request depends only on its route values, query, body and caller.
    /// </summary>
    public InventoryController(
        IInventoryCategoryService categories,
        IInventoryItemService items,
        IInventoryOrderService orders)
    {
        _categories = categories;
        _items = items;
        _orders = orders;
    }

    [HttpPost("categories")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> CreateCategory(Guid schoolId, CreateInventoryCategoryRequest request, CancellationToken cancellationToken)
    {
        // Each action repeats the school check first, since permissions alone do not tie the
        // caller to this schoolId.
        var accessCheck = CheckSchoolAccess(schoolId);
        // A non-null check result is returned unchanged, so the caller gets whatever response the
        // base check built and nothing is written.
        if (accessCheck != null) return accessCheck;
        // The category is created under the route's schoolId; on success the service data is
        // returned with 200, not 201 with a location.
        var result = await _categories.CreateAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// When the query omits them, page defaults to 1 and pageSize to 20, and a missing search is
    /// passed on as null.
    /// </summary>
    [HttpGet("categories")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetCategories(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // page and pageSize are passed through unchecked, so zero, negative or very large values
        // are left to the service to handle.
        var result = await _categories.GetAllAsync(schoolId, page, pageSize, search, cancellationToken);
        // This list read always answers 200 with whatever the service returns, including an empty
        // page; there is no success flag to check.
        return Ok(result);
    }

    /// <summary>
    /// Slim, unpaginated lookup of categories for dropdowns.
    /// </summary>
    [HttpGet("categories/select")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetCategoriesSelect(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Unlike the paged list, this call takes no page, size or search, so the whole selection
        // comes back in one response.
        var result = await _categories.GetSelectAsync(schoolId, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Size labels the school has used before in this category — the
    /// autocomplete source for the variant size field.
    /// </summary>
    [HttpGet("categories/{categoryId:guid}/sizes")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetCategorySizes(Guid schoolId, Guid categoryId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // schoolId and categoryId both go to the service; whatever it returns, including an empty
        // set, is sent with 200.
        var sizes = await _categories.GetKnownSizesAsync(schoolId, categoryId, cancellationToken);
        return Ok(sizes);
    }

    [HttpPut("categories/{id:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> UpdateCategory(Guid schoolId, Guid id, UpdateInventoryCategoryRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The route id picks the category to change and the request body carries the new values;
        // validation errors come back as 400.
        var result = await _categories.UpdateAsync(schoolId, id, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("categories/{id:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> DeleteCategory(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // A category the service refuses to delete gives 400 with its reasons, not 404.
        var result = await _categories.DeleteAsync(schoolId, id, cancellationToken);
        // Deletes return 204 on success and 400 with reasons otherwise, matching the item and
        // variant deletes below.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("items")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> CreateItem(Guid schoolId, CreateInventoryItemRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // New items are created under the route's schoolId, whatever the request body holds.
        var result = await _items.CreateAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("items")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetItems(Guid schoolId, [FromQuery] InventoryItemQuery query, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The InventoryItemQuery properties are bound from query-string keys of the same names, so
        // filters and paging arrive together in one object.
        var result = await _items.GetAllAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("items/{id:guid}")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetItem(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        var result = await _items.GetByIdAsync(schoolId, id, cancellationToken);
        // Only the single-item read maps failure to 404; the write endpoints use 400.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("items/{id:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> UpdateItem(Guid schoolId, Guid id, UpdateInventoryItemRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The update uses the same id-plus-body pattern as categories, and an unknown id is
        // reported as 400 rather than 404.
        var result = await _items.UpdateAsync(schoolId, id, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("items/{id:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> DeleteItem(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        var result = await _items.DeleteAsync(schoolId, id, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("items/{itemId:guid}/variants")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> CreateVariant(Guid schoolId, Guid itemId, CreateInventoryItemVariantRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The new variant is created under itemId within this school; success returns the service
        // data with 200.
        var result = await _items.CreateVariantAsync(schoolId, itemId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("items/{itemId:guid}/variants/{variantId:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> UpdateVariant(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryItemVariantRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Both itemId and variantId are passed so the service can check the variant belongs to
        // that item within this school.
        var result = await _items.UpdateVariantAsync(schoolId, itemId, variantId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("items/{itemId:guid}/variants/{variantId:guid}")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> DeleteVariant(Guid schoolId, Guid itemId, Guid variantId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Variant delete takes the same three ids as update, so the parent item and the school are
        // both part of the lookup.
        var result = await _items.DeleteVariantAsync(schoolId, itemId, variantId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// PUT /api/v1/school/{schoolId}/inventory/items/{itemId}/variants/{variantId}/listing
    /// Set or clear the per-variant shop listing overrides.
    /// </summary>
    [HttpPut("items/{itemId:guid}/variants/{variantId:guid}/listing")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> UpdateVariantListing(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryVariantListingRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The listing overrides are sent to their own service call, separate from
        // UpdateVariantAsync, so a listing change and an edit of the variant's own fields are
        // separate requests.
        var result = await _items.UpdateVariantListingAsync(schoolId, itemId, variantId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("orders")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetOrders(Guid schoolId, [FromQuery] InventoryOrderQuery query, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Order filters and paging come from InventoryOrderQuery bound from the query string, and
        // the result is returned with 200 as it stands.
        var result = await _orders.GetOrdersAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Fulfilment alone requires inventory.disperse, so a user can hold the right to fulfil orders
    /// without the manage permission that cancel and stock changes need.
    /// </summary>
    [HttpPost("orders/{orderId:guid}/fulfill")]
    [HasPermission("inventory.disperse")]
    public async Task<IActionResult> FulfillOrder(Guid schoolId, Guid orderId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // The return value is ignored: when the name-identifier claim is missing or not a Guid,
        // fulfilment still proceeds with a null user id.
        TryGetUserId(out var disperseUserId);
        // disperseUserId is a nullable Guid, so the service receives either the parsed caller id
        // or null for the same order.
        var result = await _orders.FulfillAsync(schoolId, orderId, disperseUserId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("orders/{orderId:guid}/cancel")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> CancelOrder(Guid schoolId, Guid orderId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Cancel answers 204 with no body on success, while fulfil returns the service data with
        // 200.
        var result = await _orders.CancelAsync(schoolId, orderId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    /// <summary>
    /// A stock adjustment is addressed to one variant of one item; the adjusting user's id is read
    /// before the service call.
    /// </summary>
    [HttpPost("items/{itemId:guid}/variants/{variantId:guid}/adjustments")]
    [HasPermission("inventory.manage")]
    public async Task<IActionResult> CreateStockAdjustment(Guid schoolId, Guid itemId, Guid variantId, CreateInventoryStockAdjustmentRequest request, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // As with fulfilment, a caller whose claim does not parse records the adjustment with a
        // null user id rather than being refused.
        TryGetUserId(out var adjustingUserId);
        // The user id goes to the service alongside the request body, so the adjustment can carry
        // who made it.
        var result = await _items.CreateStockAdjustmentAsync(schoolId, itemId, variantId, adjustingUserId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("items/{itemId:guid}/variants/{variantId:guid}/adjustments")]
    [HasPermission("inventory.view")]
    public async Task<IActionResult> GetStockAdjustments(Guid schoolId, Guid itemId, Guid variantId, [FromQuery] InventoryStockAdjustmentQuery query, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck != null) return accessCheck;
        // Adjustment history is read per variant, with filters and paging bound from
        // InventoryStockAdjustmentQuery, and is always returned with 200.
        var result = await _items.GetStockAdjustmentsAsync(schoolId, itemId, variantId, query, cancellationToken);
        return Ok(result);
    }

    /// <returns>
    /// <see langword="true"/> when the current user's name-identifier claim parses as a
    /// <see cref="Guid"/>; otherwise <see langword="false"/> and <paramref name="userId"/> is null.
    /// </returns>
    private bool TryGetUserId(out Guid? userId)
    {
        // FindFirstValue returns null when the claim is absent, and Guid.TryParse then returns
        // false, so both cases reach the null branch.
        var claim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // A claim in a standard Guid format parses and is returned. A value such as "42" or an
        // empty string fails, so the method takes the null branch.
        if (Guid.TryParse(claim, out var parsed))
        {
            userId = parsed;
            return true;
        }
        // The out parameter must be assigned on every path, so the failure branch sets it to null
        // explicitly before returning false.
        userId = null;
        return false;
    }
}
